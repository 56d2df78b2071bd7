/*
 * Turns a SOAP 1.2 fault element into a SoapFault with a code, a subcode and a reason text. Only a
 * Sender code and a FailedAuthentication subcode are recognised, and everything else is reported
 * as Unknown. Each part is read from the first matching descendant, and namespace prefixes are
 * stripped from the values before they are compared to fixed names.
 */
using System.Linq;
using System.Xml.Linq;

namespace Obrabex.Sdx.ClientServer.CSLib.FederatedTokenExchange {
    internal class SoapFault {
        static private XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
        static private XNamespace SecExt = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

        /// <summary>
        /// Returns the text after the first occurrence of the prefix plus a colon: prefix s with
        /// value s:Sender gives Sender. If the namespace has no prefix in scope, prefix is null and
        /// the marker is a lone colon, so env:Sender still gives Sender.
        /// </summary>
        private static string stripPrefix(string prefix, string value) {
            var marker = prefix + ":";
            var index = value.IndexOf(marker);
            if (index >= 0) {
                return value.Substring(index + marker.Length, value.Length - (index + marker.Length));
            }

            return value;
        }

        private static FaultCode getCode(XElement fault) {
            var nsSoap = fault.GetPrefixOfNamespace(Soap);
            // Descendants returns nodes in document order, so the Code's own Value comes before
            // any Value nested in its Subcode.
            var node = fault.Descendants(Soap + "Value").FirstOrDefault();
            if (node != null) {
                if (stripPrefix(nsSoap, node.Value) == FaultCode.Sender.Code) {
                    return FaultCode.Sender;
                }
            }

            return FaultCode.Unknown;
        }

        private static FaultCode getSubCode(XElement fault) {
            var subCode = fault.Descendants(Soap + "Subcode").FirstOrDefault();
            if (subCode != null) {
                var node = subCode.Descendants(Soap + "Value").FirstOrDefault();
                if (node != null) {
                    // The prefix is looked up from the Value node, whose scope includes
                    // declarations on the node itself and on its ancestors.
                    var nsSecExt = node.GetPrefixOfNamespace(SecExt);
                    if (stripPrefix(nsSecExt, node.Value) == "FailedAuthentication") {
                        return FaultCode.AuthenticateFailed;
                    }
                }
            }

            return FaultCode.Unknown;
        }

        private static string getReason(XElement fault) {
            var reason = fault.Descendants(Soap + "Reason").FirstOrDefault();
            if (reason != null) {
                var node = reason.Descendants(Soap + "Text").FirstOrDefault();
                if (node != null) {
                    return node.Value;
                }
            }

            // Fallback text used when the fault has no Reason/Text element.
            return "Soap fault";
        }

        public static SoapFault Create(XElement fault) {
            var code = getCode(fault);
            var subCode = getSubCode(fault);
            var reason = getReason(fault);

            return new SoapFault(code, subCode, reason);
        }

        protected SoapFault(FaultCode code, FaultCode subCode, string reason) {
            Code = code;
            SubCode = subCode;
            Reason = reason;
        }

        public string Reason { get; private set; }

        public FaultCode Code { get; private set; }

        public FaultCode SubCode { get; private set; }
    }

    internal class FaultCode {
        public static FaultCode Sender = new FaultCode("Sender");
        public static FaultCode Unknown = new FaultCode("Unknown");
        public static FaultCode AuthenticateFailed = new FaultCode("AuthenticateFailed");

        protected FaultCode(string code) {
            Code = code;
        }

        public string Code { get; private set; }

        public override string ToString() {
            return Code;
        }

        /// <summary>
        /// Equality and the hash use only the Code string, so a subclass instance built with the
        /// same text equals the matching static instance.
        /// </summary>
        public override bool Equals(object obj) {
            var x = obj as FaultCode;

            return x != null && x.Code == Code;
        }

        public override int GetHashCode() {
            return Code.GetHashCode();
        }
    }
}
