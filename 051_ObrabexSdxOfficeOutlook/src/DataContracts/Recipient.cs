/*
 * An XML-serializable recipient whose root and Members items are both named ExpandedRecipient, so
 * expanded members can nest as a tree of the same type. It converts to a RecipientInfo from its
 * SMTP address and display name. It formats itself as a quoted display name followed by that SMTP
 * address.
 */
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Office.Outlook.Internal;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
namespace Obrabex.Sdx.Office.Outlook.DataContracts
{
    [Serializable]
    [XmlRoot( "ExpandedRecipient" )]
    public sealed class Recipient
    {
        /// <summary>
        /// Stays null until RecipientType is assigned; while it is null, the type is derived from
        /// the Outlook Type property.
        /// </summary>
        private RecipientType? _type;

        [XmlArrayItem( "ExpandedRecipient" )]
        public Recipient[] Members
        {
            get;
            set;
        }

        /// <summary>
        /// Not serialized, so after deserialization the value is derived from Type again unless it
        /// is assigned.
        /// </summary>
        [XmlIgnore]
        public RecipientType RecipientType
        {
            get
            {
                // An assigned value wins; otherwise Type is mapped through ToRecipientType, so
                // later changes to Type show here only while nothing has been assigned.
                return ( this._type.HasValue ? this._type.GetValueOrDefault() : this.Type.ToRecipientType() );
            }
            set
            {
                this._type = new RecipientType?( value );
            }
        }

        public string Address
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public OlDisplayType? DisplayType
        {
            get;
            set;
        }

        public string Smtp
        {
            get;
            set;
        }

        public OlMailRecipientType Type
        {
            get;
            set;
        }

        public Recipient()
        {
        }

        public RecipientInfo ToRecipientInfo()
        {
            // Smtp is used as the address, not Address.
            return new RecipientInfo(this.Smtp, this.DisplayName);
        }

        public override string ToString()
        {
            string str;
            if (!string.IsNullOrEmpty(this.DisplayName))
            {
                str = string.Concat(new string[] { "\"", this.DisplayName.Trim().Replace("\"", ""), "\" ", this.Smtp });
            }
            else
            {
                str = this.Smtp;
            }
            return str;
        }
    }
}
