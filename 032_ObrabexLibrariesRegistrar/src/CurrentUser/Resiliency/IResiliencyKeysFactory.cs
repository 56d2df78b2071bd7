/*
 * Factory contract with five methods. Each returns an IResiliencyKeys for one kind of resiliency
 * sub-key.
 */
namespace Obrabex.Libraries.Registrar.CurrentUser.Resiliency;

public interface IResiliencyKeysFactory
{
    IResiliencyKeys CreateDoNotDisableResiliencyKeys();
    IResiliencyKeys CreateDisabledItemsResiliencyKeys();
    IResiliencyKeys CreateCrashingAddinListResiliencyKeys();
    IResiliencyKeys CreateNotificationReminderAddinDataResiliencyKeys();
    IResiliencyKeys AddinListResiliencyKeys();
}
