namespace Obrabex.libraries.OutlookDeveloperFramework.Wrappers
{
    /// <summary>Carries an Outlook item (a mail item or a stand-in) to the mail property readers.</summary>
    public sealed class MailWrapper
    {
        public MailWrapper(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }
}
