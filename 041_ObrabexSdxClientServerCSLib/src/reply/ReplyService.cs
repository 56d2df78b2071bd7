using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Obrabex.Sdx.ClientServer.CSLib.WS;

namespace Obrabex.Sdx.ClientServer.CSLib.reply
{
  /// <remarks/>
  [GeneratedCode("wsdl", "2.0.50727.3038")]
  [DebuggerStepThrough]
  [DesignerCategory("code")]
  [WebServiceBinding(Name = "ReplyServiceSoap", Namespace = "http://webreply.vendor.example/namespace/webreply/1")]
  public class ReplyService : SoapHttpClientProtocolEx<ReplyService>
  {
    private SendOrPostCallback GetComposeNewUrlOperationCompleted;

    private SendOrPostCallback GetWebReplyUrlOperationCompleted;

    /// <remarks/>
    public ReplyService()
    {
      this.Url = "https://switch.example/reader/reply.asmx";
    }

    /// <remarks/>
    public event GetComposeNewUrlCompletedEventHandler GetComposeNewUrlCompleted;

    /// <remarks/>
    public event GetWebReplyUrlCompletedEventHandler GetWebReplyUrlCompleted;

    /// <remarks/>
    [SoapDocumentMethod("http://webreply.vendor.example/namespace/webreply/1/GetComposeNewUrl", RequestNamespace = "http://webreply.vendor.example/namespace/webreply/1", ResponseNamespace = "http://webreply.vendor.example/namespace/webreply/1", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    [SoapHeader("SecurityHeader", Direction = SoapHeaderDirection.InOut)]
    [SoapHeader("ServerInfoHeader", Direction = SoapHeaderDirection.Out)]
    [SoapHeader("ClientVersionHeader", Direction = SoapHeaderDirection.In)]
    public string GetComposeNewUrl(System.Guid userId)
    {
      return ((string)(this.Invoke("GetComposeNewUrl", new object[] {
                        userId})[0]));
    }
    
    /// <remarks/>
    public void GetComposeNewUrlAsync(System.Guid userId)
    {
      this.GetComposeNewUrlAsync(userId, null);
    }
    
    /// <remarks/>
    public void GetComposeNewUrlAsync(System.Guid userId, object userState)
    {
      if ((this.GetComposeNewUrlOperationCompleted == null))
      {
        this.GetComposeNewUrlOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetComposeNewUrlOperationCompleted);
      }
      this.InvokeAsync("GetComposeNewUrl", new object[] {
                        userId}, this.GetComposeNewUrlOperationCompleted, userState);
    }
    
    private void OnGetComposeNewUrlOperationCompleted(object arg)
    {
      if ((this.GetComposeNewUrlCompleted != null))
      {
        System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
        this.GetComposeNewUrlCompleted(this, new GetComposeNewUrlCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }
    
    /// <remarks/>
    [SoapDocumentMethod("http://webreply.vendor.example/namespace/webreply/1/GetWebReplyUrl", RequestNamespace = "http://webreply.vendor.example/namespace/webreply/1", ResponseNamespace = "http://webreply.vendor.example/namespace/webreply/1", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    [SoapHeader("SecurityHeader", Direction = SoapHeaderDirection.InOut)]
    [SoapHeader("ServerInfoHeader", Direction = SoapHeaderDirection.Out)]
    [SoapHeader("ClientVersionHeader", Direction = SoapHeaderDirection.In)]
    public string GetWebReplyUrl([XmlElement(IsNullable = true)] OriginalMessageInfo mi)
    {
      return ((string)(this.Invoke("GetWebReplyUrl", new object[] {
                        mi})[0]));
    }
    
    /// <remarks/>
    public void GetWebReplyUrlAsync(OriginalMessageInfo mi)
    {
      this.GetWebReplyUrlAsync(mi, null);
    }
    
    /// <remarks/>
    public void GetWebReplyUrlAsync(OriginalMessageInfo mi, object userState)
    {
      if ((this.GetWebReplyUrlOperationCompleted == null))
      {
        this.GetWebReplyUrlOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetWebReplyUrlOperationCompleted);
      }
      this.InvokeAsync("GetWebReplyUrl", new object[] {
                        mi}, this.GetWebReplyUrlOperationCompleted, userState);
    }
    
    private void OnGetWebReplyUrlOperationCompleted(object arg)
    {
      if ((this.GetWebReplyUrlCompleted != null))
      {
        System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
        this.GetWebReplyUrlCompleted(this, new GetWebReplyUrlCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }
    
    /// <remarks/>
    public new void CancelAsync(object userState)
    {
      base.CancelAsync(userState);
    }
}
}
