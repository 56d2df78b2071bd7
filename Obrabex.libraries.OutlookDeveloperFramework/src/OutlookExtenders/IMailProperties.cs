using Obrabex.libraries.OutlookDeveloperFramework.Wrappers;

namespace Obrabex.libraries.OutlookDeveloperFramework.OutlookExtenders
{
    /// <summary>Reads the transport properties of an Outlook item.</summary>
    public interface IMailProperties
    {
        MailProperties FromOutlook(MailWrapper mail);
    }

    public sealed class MailProperties
    {
        public string MessageId { get; set; }
    }
}
