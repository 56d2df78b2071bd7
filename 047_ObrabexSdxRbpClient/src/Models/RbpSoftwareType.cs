namespace Obrabex.Sdx.Rbp.Client.Models
{
    /// <summary>
    /// The software that sends a request; its name is the User-Agent product.
    /// </summary>
    public enum RbpSoftwareType
    {
        Outlook,
        MJML_SDK
    }
}
