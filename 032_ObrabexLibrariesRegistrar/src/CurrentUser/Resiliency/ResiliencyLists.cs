namespace Obrabex.Libraries.Registrar.CurrentUser.Resiliency;

// Outlook resiliency lists named by IResiliencyKey and IPolicyResiliencyKey; nothing reads their members.
public interface IEnableObrabexAddin { }
public interface IDoNotDisableAddinList { }
public interface IDisabledItems { }
public interface ICrashingAddinList { }
public interface INotificationReminderAddinData { }
public sealed class AddinList { }
