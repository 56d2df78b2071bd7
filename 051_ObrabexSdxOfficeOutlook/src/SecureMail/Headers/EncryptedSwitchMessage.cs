/*
 * Typed view over a StructuredHeader in which each property reads or writes one named field, and
 * the timestamp is read as a nullable date. SwitchItemProperties writes its content string to an
 * item as a text property and parses it back through the string constructor.
 * DecryptedSwitchMessage derives from this class and adds a sensitivity field.
 */
using System;
using Obrabex.Sdx.Mail.Headers;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Headers
{
    internal class EncryptedSwitchMessage : StructuredHeader
    {
        /// <summary>
        /// LabelId is kept under "labelid" here, while DraftSwitchMessge keeps a property of the
        /// same name under "classification".
        /// </summary>
        private const string ClassificationIdField = "labelid";
        private const string DateTimeField = "datetime";
        private const string ServerField = "server";
        private const string MediaIdField = "mediaid";
        private const string OrganisationField = "organisation";
        private const string AuthorUpnField = "authorupn";

        public EncryptedSwitchMessage()
            : base(string.Empty)
        {
        }
        
        /// <summary>
        /// Takes the text that SwitchItemProperties reads back from an item, which is the same text
        /// ToContentString produced when it was stored.
        /// </summary>
        public EncryptedSwitchMessage(string body)
            : base(string.Empty, body)
        {
        }

        public string LabelId
        {
            get { return GetField(ClassificationIdField); }
            set { SetField(ClassificationIdField, value); }
        }

        public DateTime? DateTime
        {
            get { return GetFieldAsDate(DateTimeField); }
            set { SetField(DateTimeField, value); }
        }

        public string Server
        {
            get { return GetField(ServerField); }
            set { SetField(ServerField, value); }
        }

        public string MediaId
        {
            get { return GetField(MediaIdField); }
            set { SetField(MediaIdField, value); }
        }

        public string Organisation
        {
            get { return GetField(OrganisationField); }
            set { SetField(OrganisationField, value); }
        }

        public string AuthorUpn
        {
            get { return GetField(AuthorUpnField); }
            set { SetField(AuthorUpnField, value); }
        }
    }
}
