/*
 * Adds WS-Addressing headers to outgoing SOAP calls and accepts the Action header on replies.
 * Before serialization, Action, MessageID and ReplyTo are each inserted at index 0, so they end up
 * first in the order Action, MessageID, ReplyTo. To is appended last, and Action and To carry
 * MustUnderstand. After deserialization, an unknown Action header flagged MustUnderstand is marked
 * understood. The attribute attaches the extension to individual methods.
 */
using System;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Obrabex.Sdx.ClientServer.CSLib
{
  /// <summary>
  /// SoapExtension that inserts basic WS-Addressing headers into the message.
  /// </summary>
  public class WaAddressingExtension : SoapExtension
  {
    [XmlRoot("Action", Namespace = "http://www.w3.org/2005/08/addressing")]
    [Serializable]
    public class ActionHeader : SoapHeader
    {
      [XmlText]
      public string Action { get; set; }
    }

    [XmlRoot("MessageID", Namespace = "http://www.w3.org/2005/08/addressing")]
    [Serializable]
    public class MessageIdHeader : SoapHeader
    {
      [XmlText]
      public string Id { get; set; }
    }

    [XmlRoot("ReplyTo", Namespace = "http://www.w3.org/2005/08/addressing")]
    [Serializable]
    public class ReplyToHeader : SoapHeader
    {
      [XmlElement("Address")]
      public string Address { get; set; }
    }

    [XmlRoot("To", Namespace = "http://www.w3.org/2005/08/addressing")]
    [Serializable]
    public class ToHeader : SoapHeader
    {
      [XmlText]
      public string Address { get; set; }
    }

    /// <summary>
    /// No per-service or per-method state is kept, so both initializers return null and Initialize
    /// does nothing.
    /// </summary>
    public override object GetInitializer(Type serviceType)
    {
      return null;
    }

    public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute)
    {
      return null;
    }

    public override void Initialize(object initializer)
    {
    }

    public override void ProcessMessage(SoapMessage message)
    {
      switch (message.Stage)
      {
        case SoapMessageStage.AfterDeserialize:
          for (int i = 0; i < message.Headers.Count; i++)
          {
            var header = message.Headers[i] as SoapUnknownHeader;
            // An Action header with no bound header type arrives as a SoapUnknownHeader. Setting
            // DidUnderstand keeps the framework from rejecting a reply that demands it be
            // understood.
            if (header != null && !header.DidUnderstand && header.MustUnderstand &&
                header.Element.LocalName == "Action" && header.Element.NamespaceURI == "http://www.w3.org/2005/08/addressing")
            {
              header.DidUnderstand = true;
            }
          }

          break;
        case SoapMessageStage.BeforeSerialize:
          message.Headers.Insert(0, new ReplyToHeader { Address = "http://www.w3.org/2005/08/addressing/anonymous" });
          // Each call gets a fresh GUID-based message ID in "urn:uuid:" form.
          message.Headers.Insert(0, new MessageIdHeader { Id = "urn:uuid:" + Guid.NewGuid() });
          message.Headers.Insert(0, new ActionHeader { Action = message.Action, MustUnderstand = true });
          message.Headers.Add(new ToHeader { Address = message.Url, MustUnderstand = true });
          break;
      }
    }
  }

  /// <summary>
  /// Attribute used to apply the WaAddressingExtension.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public class WsAddressingExtensionAttribute : SoapExtensionAttribute
  {
    public override Type ExtensionType
    {
      get { return typeof(WaAddressingExtension); }
    }

    public override int Priority { get; set; }
  }
}
