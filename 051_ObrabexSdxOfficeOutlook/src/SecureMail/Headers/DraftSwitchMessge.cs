/*
 * Typed view over a StructuredHeader in which each property reads or writes one named field, and
 * the two bounds are read as nullable dates. SwitchItemProperties stores its content string on an
 * item and rebuilds it through the string constructor.
 */
using System;
using Obrabex.Sdx.Mail.Headers;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Headers
{
    internal sealed class DraftSwitchMessge : StructuredHeader
    {
        /// <summary>
        /// The key "classification" differs from the "labelid" key that EncryptedSwitchMessage uses
        /// for its own LabelId, so the two headers do not share that field by name.
        /// </summary>
        private const string ClassificationIdField = "classification";
        private const string NotBeforeField = "notbefore";
        private const string NotAfterField = "notafter";

        public DraftSwitchMessge() 
            : base(string.Empty)
        {            
        }

        public DraftSwitchMessge(string body) 
            : base(string.Empty, body)
        {
        }

        public string LabelId
        {
            get { return GetField(ClassificationIdField); }
            set { SetField(ClassificationIdField, value); }
        }

        public DateTime? NotBefore
        {
            get { return GetFieldAsDate(NotBeforeField); }
            set { SetField(NotBeforeField, value); }
        }

        public DateTime? NotAfter
        {
            get { return GetFieldAsDate(NotAfterField); }
            set { SetField(NotAfterField, value); }
        }
    }
}
