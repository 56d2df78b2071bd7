// Stand-in for Aspose.Email (paid, not served here): messages cannot be loaded; members exist only so callers compile.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net.Mime;

namespace Aspose.Email
{
    /// <summary>
    /// SetLicense, inherited from LicenseBase, only throws ArgumentNullException for a null stream
    /// and reads nothing from it in this stub, unlike Aspose.Email, which loads and checks the
    /// licence it is given.
    /// </summary>
    public class License : LicenseBase { }

    public class FormatNotSupportedException : Exception
    {
        public FormatNotSupportedException(string message) : base(message) { }
        public FormatNotSupportedException(string message, Exception innerException) : base(message, innerException) { }
    }

    public enum TextFormat { Plain, Html }
    [Flags] public enum MhtFormatOptions { None = 0, WriteHeader = 1, WriteOutlineAttachments = 2, WriteCompleteEmailAddress = 4, RenderCalendarEvent = 8, RenderVCardInfo = 16 }

    public class MessageFormat
    {
        public static readonly MessageFormat Msg = new MessageFormat(), Eml = new MessageFormat();
    }

    public class LoadOptions { public MessageFormat MessageFormat { get; protected set; } }
    public class MsgLoadOptions : LoadOptions { public MsgLoadOptions() => MessageFormat = MessageFormat.Msg; }
    public class EmlLoadOptions : LoadOptions { public EmlLoadOptions() => MessageFormat = MessageFormat.Eml; }

    public class SaveOptions { }
    public class MhtSaveOptions : SaveOptions
    {
        public MhtFormatOptions MhtFormatOptions { get; set; }
        public bool SkipInlineImages { get; set; }
    }

    public class Attachment
    {
        public string Name => throw StandIn.No();
        public bool IsEmbeddedMessage => throw StandIn.No();
        public Stream ContentStream => throw StandIn.No();
    }

    public class AttachmentCollection : List<Attachment> { }

    public class AlternateView
    {
        public ContentType ContentType => throw StandIn.No();
        public void Save(Stream stream) => throw StandIn.No();
    }

    public class MailMessage : IDisposable
    {
        /// <summary>
        /// Load throws NotSupportedException for every stream in this stub, unlike Aspose.Email,
        /// which parses the stream as MSG or EML according to the load options and returns the
        /// message.
        /// </summary>
        public static MailMessage Load(Stream stream, LoadOptions options) => throw StandIn.No();
        public List<AlternateView> AlternateViews => throw StandIn.No();
        public NameValueCollection Headers => throw StandIn.No();
        public AttachmentCollection Attachments => throw StandIn.No();
        public string Body => throw StandIn.No();
        public bool IsBodyHtml => throw StandIn.No();
        public string GetHtmlBodyText(bool shouldConvertToPlainText) => throw StandIn.No();
        public void Save(Stream stream, SaveOptions options) => throw StandIn.No();
        public void Dispose() { }
    }
}

namespace Aspose.Email.Calendar
{
    public class AppointmentLoadOptions
    {
        public bool ApplyLocalTZ { get; set; }
        public bool IgnoreSmtpAddressCheck { get; set; }
    }

    public class Appointment
    {
        /// <summary>
        /// Appointment.Load throws NotSupportedException here instead of reading an iCalendar
        /// appointment from the stream as Aspose.Email does.
        /// </summary>
        public static Appointment Load(Stream stream, AppointmentLoadOptions options) => throw StandIn.No();
        public List<object> Attendees => throw StandIn.No();
        public string Location => throw StandIn.No();
        public string Summary => throw StandIn.No();
        public string Description => throw StandIn.No();
        public string HtmlDescription => throw StandIn.No();
        public AttachmentCollection Attachments => throw StandIn.No();
    }
}

namespace Aspose.Email.PersonalInfo
{
    public enum ContactLoadFormat { VCard, Msg }

    public class Contact
    {
        public static Contact Load(Stream stream, ContactLoadFormat format) => throw StandIn.No();
        public string Location => throw StandIn.No();
        public string OfficeLocation => throw StandIn.No();
        public string FreeBusyLocation => throw StandIn.No();
        public string ComputerNetworkName => throw StandIn.No();
        public string PreferredTextEncoding => throw StandIn.No();
        public string Initials => throw StandIn.No();
        public string DisplayName => throw StandIn.No();
        public string Prefix => throw StandIn.No();
        public string GivenName => throw StandIn.No();
        public string MiddleName => throw StandIn.No();
        public string Surname => throw StandIn.No();
        public string Suffix => throw StandIn.No();
        public string Nickname => throw StandIn.No();
        public string CompanyName => throw StandIn.No();
        public string Profession => throw StandIn.No();
        public string JobTitle => throw StandIn.No();
        public string DepartmentName => throw StandIn.No();
        public string FileAs => throw StandIn.No();
        public string Account => throw StandIn.No();
        public string OrganizationalIdNumber => throw StandIn.No();
        public string CustomerId => throw StandIn.No();
        public string GovernmentIdNumber => throw StandIn.No();
        public string Hobbies => throw StandIn.No();
        public string Language => throw StandIn.No();
        public string Notes => throw StandIn.No();
        public TextFormat NotesFormat => throw StandIn.No();
        public List<object> EmailAddresses => throw StandIn.No();
        public List<object> PhysicalAddresses => throw StandIn.No();
        public List<object> PhoneNumbers => throw StandIn.No();
        public List<object> InstantMessengers => throw StandIn.No();
        public List<object> Urls => throw StandIn.No();
        public List<object> AssociatedPersons => throw StandIn.No();
        public AttachmentCollection Attachments => throw StandIn.No();
    }
}
