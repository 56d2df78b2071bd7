using System;
using System.Web.Services.Protocols;

namespace Obrabex.Sdx.ClientServer.CSLib.WS
{
	/// <summary>
	/// Lets a SOAP 1.2 proxy read a reply whose Content-Type is not application/soap+xml (e.g.
	/// text/xml from a gateway): the media type is replaced, the parameters are kept.
	/// </summary>
	public class ContentTypePatcherExtension : SoapExtension
	{
		public override object GetInitializer(Type serviceType) => null;

		public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute) => null;

		public override void Initialize(object initializer)
		{
		}

		public override void ProcessMessage(SoapMessage message)
		{
			if (message.Stage == SoapMessageStage.BeforeDeserialize && message is SoapClientMessage &&
				message.SoapVersion == SoapProtocolVersion.Soap12 && message.ContentType != null &&
				!message.ContentType.StartsWith("application/soap+xml", StringComparison.OrdinalIgnoreCase))
			{
				var semi = message.ContentType.IndexOf(';');
				message.ContentType = "application/soap+xml" + (semi < 0 ? "" : message.ContentType.Substring(semi));
			}
		}
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ContentTypePatcherExtensionAttribute : SoapExtensionAttribute
	{
		public override Type ExtensionType => typeof(ContentTypePatcherExtension);

		public override int Priority { get; set; }
	}
}
