namespace Obrabex.Sdx.ClientServer.CSLib.reply
{
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using Obrabex.Common.Diagnostics;

    /// <remarks/>
    [GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void GetComposeNewUrlCompletedEventHandler(object sender, GetComposeNewUrlCompletedEventArgs e);

    /// <remarks/>
    [GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void GetWebReplyUrlCompletedEventHandler(object sender, GetWebReplyUrlCompletedEventArgs e);
}
