/*
 * Groups four sub-key views under one key and also inherits the members of IEnableObrabexAddin
 * from the Machine namespace.
 */
using Obrabex.Libraries.Registrar.Machine;

namespace Obrabex.Libraries.Registrar.CurrentUser.Resiliency;

public interface IResiliencyKey: IEnableObrabexAddin
{
    IDoNotDisableAddinList DoNotDisable { get; }
    IDisabledItems DisabledItems { get; }
    ICrashingAddinList CrashingAddinList { get; }
    INotificationReminderAddinData NotificationReminderAddinData { get; }
}
