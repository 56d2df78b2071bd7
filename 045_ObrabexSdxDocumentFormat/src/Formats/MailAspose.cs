/*
 * Loads mail-family files into one of three Aspose.Email objects and serves the IDocumentFormat
 * operations from it. The constructor picks a calendar, contact or mail message from the file
 * extension. For an Outlook .msg file it may swap the message for the vCard or iCalendar content
 * it carries, and the content type changes to match. GetMetadata, Extract and SaveAsPdf then
 * branch on whichever of the three fields is set, so those fields are the state every method
 * shares. Extract recurses into attachments through DocumentFormatFactory, and the Aspose licence
 * is applied before anything is loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Aspose.Email;
using Aspose.Email.Calendar;
using Aspose.Email.PersonalInfo;
using Obrabex.Sdx.DocumentFormat.Extensions;

namespace Obrabex.Sdx.DocumentFormat.Formats
{
    public class MailAspose : IDocumentFormat
    {
        private MailMessage _mailMessage;
        private Appointment _calendar;
        private Contact _contact;
        /// <summary>
        /// Set on every constructor path that returns normally and overwritten when the item is
        /// swapped: "text/calendar", "text/vcard", "application/vnd.ms-outlook" for .msg, or
        /// "message/rfc822" for .eml.
        /// </summary>
        private readonly string _contentType;

        // This lazy object also ensures static fields and constructors are initialized before
        // referencing.
        private static readonly Lazy<bool> s_init = new Lazy<bool>(
            () =>
            {
                // Load Aspose License.
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                // The licence comes from an embedded resource whose name ends in Aspose.Total.lic.
                // First throws when there is none, and because Lazy caches a factory exception,
                // every later LoadLicense call rethrows it.
                var resourceNames = assembly.GetManifestResourceNames();
                var resourceName = resourceNames.First(x => x.EndsWith("Aspose.Total.lic"));			
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    new License().SetLicense(stream);
                }
                return true;
            }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

		/// <summary>
		/// Forces the one-time licence load; ExecutionAndPublication makes concurrent callers wait
		/// for that single load instead of running it again.
		/// </summary>
		public static void LoadLicense()
		{
			// To init statics.
			_ = s_init.Value;
		}

        /// <summary>
        /// Only the mail message is disposed; the calendar and contact references are just dropped.
        /// A second call is harmless because the message is null-checked.
        /// </summary>
        public void Dispose()
        {
            _contact = null;
            _calendar = null;
            _mailMessage?.Dispose();
            _mailMessage = null;
        }

        public string ContentType => _contentType;

        /// <summary>
        /// Detection runs in order calendar, contact, then mail: an .ics name loads an Appointment,
        /// .vcf or .vcard loads a Contact, and .msg or .eml loads a MailMessage.
        /// </summary>
        public MailAspose(string filename, Stream stream, ConvertLoadOptions options)
        {
            LoadLicense();
            // The same buffer is kept for the whole constructor because a .msg may be parsed a
            // second time from these bytes.
            var ms = Utils.ToMemoryStream(stream, false);
            {
                var calFormat = getAppointmentLoadFormat(filename);
                if (calFormat != null)
                {
                    _calendar = Appointment.Load(ms, calFormat);
                    _contentType = "text/calendar";
                    return;
                }
                var contactFormat = getContactsLoadFormat(filename);
                if (contactFormat != null)
                {
                    _contact = Contact.Load(ms, contactFormat.Value);
                    _contentType = "text/vcard";
                    return;
                }
                var emailFormat = getEmailLoadFormat(filename);
                // email is true only for .msg; it sets the content type and decides whether the
                // alternate-view checks below run, since .eml returns straight after loading.
                var email = emailFormat.MessageFormat.Equals(MessageFormat.Msg);
                _contentType = email ? "application/vnd.ms-outlook" : "message/rfc822";

                try
                {
                    // Rewinds so the parse starts at the first byte whatever earlier reads did to
                    // the position.
                    ms.Position = 0;
                    _mailMessage = MailMessage.Load(ms, emailFormat);
                }
                catch (InvalidOperationException e)
                {
                    // Rewrapped so callers see a format error rather than a generic
                    // InvalidOperationException; the original is kept as the inner exception.
                    throw new Aspose.Email.FormatNotSupportedException(e.Message, e);
                }

                if (!email)
                    return;
                
                // A .msg with a text/vcard alternate view is treated as a contact: the original
                // bytes are parsed again with the Msg contact format instead of keeping the
                // message.
                if (_mailMessage.AlternateViews.Any(x => x.ContentType.MediaType == "text/vcard"))
                {
                    // If the contact parse throws, the mail message and its Outlook content type
                    // stay as loaded, so a failure here degrades the result rather than aborting
                    // the load.
                    try
                    {
                        // MailMessage.Load has already moved the position, so it is reset before
                        // the second parse.
                        ms.Position = 0;
                        _contact = Contact.Load(ms, ContactLoadFormat.Msg);
                        _mailMessage?.Dispose();
                        _mailMessage = null;
                        _contentType = "text/vcard";
                    }
                    catch
                    {
                        // Ignore parser failure
                    }
                }
                else
                {
                    // Without a vCard view, the first text/calendar view is copied into its own
                    // stream and parsed as an appointment; the message is replaced only if that
                    // parse succeeds.
                    var calStream = _mailMessage.AlternateViews.FirstOrDefault(x => x.ContentType.MediaType == "text/calendar");
                    if (calStream != null)
                    {
                        try
                        {
                            var calData = new MemoryStream();
                            calStream.Save(calData);
                            calData.Position = 0;
                            // Only IgnoreSmtpAddressCheck is set here, whereas the .ics path also
                            // sets ApplyLocalTZ to false.
                            _calendar = Appointment.Load(calData, new AppointmentLoadOptions() { IgnoreSmtpAddressCheck = true });
                            _mailMessage?.Dispose();
                            _mailMessage = null;
                            _contentType = "text/calendar";
                        }
                        catch
                        {
                            // Ignore parser failure
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pairs are produced lazily by an iterator, so nothing is read from the loaded item until
        /// the caller enumerates.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetMetadata()
        {
            if (_calendar != null)
            {
                // Each attendee becomes its own pair, so keys repeat: three attendees give three
                // "Attendee" entries.
                foreach (var attendee in _calendar.Attendees)
                {
                    yield return new KeyValuePair<string, string>("Attendee", attendee.ToString());
                }
                if (_calendar.Location != null)
                {
                    yield return new KeyValuePair<string, string>("Location", _calendar.Location);
                }
                if (_calendar.Summary != null)
                {
                    yield return new KeyValuePair<string, string>("Summary", _calendar.Summary);
                }
                foreach (var attachment in _calendar.Attachments)
                {
                    yield return new KeyValuePair<string, string>("Attachment", attachment.Name);
                }
            }

            if (_contact != null)
            {
                // Dictionary 2
                var dictionary2 = new Dictionary<string, string>
                {
                    ["Location"] = _contact.Location,
                    ["OfficeLocation"] = _contact.OfficeLocation,
                    ["FreeBusyLocation"] = _contact.FreeBusyLocation,
                    ["ComputerNetworkName"] = _contact.ComputerNetworkName,
                    ["PreferredTextEncoding"] = _contact.PreferredTextEncoding,
                    ["Initials"] = _contact.Initials,
                    ["DisplayName"] = _contact.DisplayName,
                    ["Prefix"] = _contact.Prefix,
                    ["GivenName"] = _contact.GivenName,
                    ["MiddleName"] = _contact.MiddleName,
                    ["Surname"] = _contact.Surname,
                    ["Suffix"] = _contact.Suffix,
                    ["Nickname"] = _contact.Nickname,
                    ["CompanyName"] = _contact.CompanyName,
                    ["Profession"] = _contact.Profession,
                    ["JobTitle"] = _contact.JobTitle,
                    ["DepartmentName"] = _contact.DepartmentName,
                    ["FileAs"] = _contact.FileAs,
                    ["Account"] = _contact.Account,
                    ["OrganizationalIdNumber"] = _contact.OrganizationalIdNumber,
                    ["CustomerId"] = _contact.CustomerId,
                    ["GovernmentIdNumber"] = _contact.GovernmentIdNumber,
                    ["Hobbies"] = _contact.Hobbies,
                    ["Language"] = _contact.Language,
                };
                // Only non-empty fields are emitted, so a contact with just a given name and a
                // surname yields two pairs from this table.
                foreach (var pair in dictionary2)
                {
                    if (!string.IsNullOrEmpty(pair.Value))
                        yield return pair;
                }
                // Enumerables
                foreach (var addr in _contact.EmailAddresses)
                {
                    // Null entries in the contact's lists are skipped; the remaining items are
                    // rendered with ToString under one fixed key per list.
                    if (addr != null)
                        yield return new KeyValuePair<string, string>("Email", addr.ToString());
                }
                foreach (var addr in _contact.PhysicalAddresses)
                {
                    if (addr != null)
                        yield return new KeyValuePair<string, string>("Address", addr.ToString());
                }
                foreach (var phone in _contact.PhoneNumbers)
                {
                    if (phone != null)
                        yield return new KeyValuePair<string, string>("PhoneNumber", phone.ToString());
                }
                foreach (var im in _contact.InstantMessengers)
                {
                    if (im != null)
                        yield return new KeyValuePair<string, string>("InstantMessenger", im.ToString());
                }
                foreach (var url in _contact.Urls)
                {
                    if (url != null)
                        yield return new KeyValuePair<string, string>("Url", url.ToString());
                }
                foreach (var relation in _contact.AssociatedPersons)
                {
                    if (relation != null)
                        yield return new KeyValuePair<string, string>("AssociatedPerson", relation.ToString());
                }
                foreach (var attachment in _contact.Attachments)
                {
                    yield return new KeyValuePair<string, string>("Attachment", attachment.Name);
                }

            }
            if ( _mailMessage != null)
            {
                // Headers are walked by position, pairing GetKey(i) with the value at the same
                // index.
                for (var i = 0; i < _mailMessage.Headers.Count; i++)
                {
                    var value = _mailMessage.Headers[i];
                    yield return new KeyValuePair<string, string>(_mailMessage.Headers.GetKey(i), value);
                }
            }
            // The ?? chain takes the mail message's attachments first, then the calendar's, then
            // the contact's, stopping at the first non-null collection.
            var allAttachments = _mailMessage?.Attachments ?? _calendar?.Attachments ?? _contact?.Attachments;
            if (allAttachments != null)
            {
                foreach (var a in allAttachments)
                {
                    yield return new KeyValuePair<string, string>("Attachment", a.Name);
                }
            }
        }
        
        /// <summary>
        /// Writes the body text of the loaded item and then, when the options allow nesting, the
        /// text of each attachment. A null writer makes the whole call do nothing.
        /// </summary>
        public void Extract(TextWriter textWriter, TextExtractionOptions options, System.Threading.CancellationToken cancellation)
        {
            if (textWriter == null)
                return;
            // When more than one block below runs, the last assignment wins, so mail attachments
            // take precedence over calendar ones, which take precedence over contact ones.
            AttachmentCollection attachments = null;
            if (_contact != null)
            {
                // HTML notes go through html2Text; notes in any other format are written as
                // stored.
                if (_contact.NotesFormat == TextFormat.Html)
                {
                    textWriter.WriteLine(html2Text(_contact.Notes, cancellation));
                }
                else
                {
                    textWriter.WriteLine(_contact.Notes);
                }
                attachments = _contact.Attachments;
            }

            if (_calendar != null)
            {
                // The HTML description is preferred when it is non-empty. Otherwise the plain
                // Description is written, which gives an empty line when it is null.
                if (!_calendar.HtmlDescription.IsNullOrEmpty())
                {
                    textWriter.WriteLine(html2Text(_calendar.HtmlDescription, cancellation));
                }
                else
                {
                    textWriter.WriteLine(_calendar.Description);
                }
                attachments = _calendar.Attachments;
            }
            if (_mailMessage != null)
            {
                // A non-blank plain body wins. HTML is converted only when the plain body is blank
                // and the message is marked as HTML; in any other case nothing is written.
                if (!string.IsNullOrWhiteSpace(_mailMessage.Body))
                {
                    textWriter.WriteLine(_mailMessage.Body);
                }
                else if (_mailMessage.IsBodyHtml)
                {
                    textWriter.WriteLine(html2Text(_mailMessage.GetHtmlBodyText(true), cancellation));
                }
                attachments = _mailMessage.Attachments;
            }

            // Attachments are processed only when MaxNested is positive, so a depth of zero stops
            // recursion at this document.
            if (options != null && options.MaxNested > 0 && attachments != null)
            {
                foreach (var attach in attachments)
                {
                    cancellation.ThrowIfCancellationRequested();
                    // Each attachment is announced with a marker line even if its content is
                    // skipped later.
                    textWriter.WriteLine("⏺Attachment:" + attach.Name);
                    var ext = Utils.GetOleFilename(null, attach.Name);

                    // Embedded messages get .msg appended so the factory routes them back to a
                    // mail format.
                    if (attach.IsEmbeddedMessage)
                        ext += ".msg";
                    if (ext == null)
                        continue;
                    textWriter.WriteLine("⏺EmbeddedDocument:" + ext);
                    // An unsupported type still leaves its EmbeddedDocument marker but contributes
                    // no text.
                    if (!DocumentFormatFactory.IsSupported(ext, Capabilities.None))
                        continue;
                    // The content stream may already have been read, so it is rewound when it
                    // allows seeking.
                    if (attach.ContentStream.CanSeek)
                        attach.ContentStream.Position = 0;
                    // No password is passed to nested documents, and a null from the factory
                    // simply skips the attachment.
                    using (var doc = DocumentFormatFactory.CreateAndLoad(ext, attach.ContentStream, null, ConvertLoadOptions.None, Capabilities.None, false))
                    {
                        if (doc == null)
                            continue;
                        // Nested documents get options from Utils.CloneOptionsReduceNesting
                        // instead of the caller's object.
                        doc.Extract(textWriter, Utils.CloneOptionsReduceNesting(options), cancellation);
                    }
                }
            }
        }

        /// <summary>
        /// Null or empty input is returned unchanged. Any exception from Utils.ConvertToPlainText
        /// falls back to the raw HTML, including a cancellation raised during conversion.
        /// </summary>
        private static string html2Text(string text, System.Threading.CancellationToken cancellation)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            try
            {
                return Utils.ConvertToPlainText(text, cancellation);
            }
            catch
            {
                return text;
            }
        }

        /// <summary>
        /// No classifier exists for mail formats, so callers get null.
        /// </summary>
        public IClassifier GetClassifier()
        {
            return null;
        }

        public static bool IsSupported(string filename, Capabilities capabilities = Capabilities.None)
        {
            return MailAsposeExtensions.IsSupported(filename, capabilities);
        }

        /// <summary>
        /// The extension is lowercased and stripped of surrounding dots, so ".MSG" becomes "msg";
        /// anything other than msg or eml yields null.
        /// </summary>
        private static LoadOptions getEmailLoadFormat(string filename)
        {
            switch (Utils.GetLowercaseExtension(filename).ToLowerInvariant().Trim('.'))
            {
                case "msg":
                    return new MsgLoadOptions();
                case "eml":
                    return new EmlLoadOptions();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns VCard for vcf or vcard, and null otherwise; null lets the constructor fall
        /// through to mail loading.
        /// </summary>
        private static ContactLoadFormat? getContactsLoadFormat(string filename)
        {
            var extension = Utils.GetLowercaseExtension(filename).ToLowerInvariant().Trim('.');
            switch (extension)
            {
                case "vcf":
                case "vcard":
                    return ContactLoadFormat.VCard;

            }
            return null;
        }

        /// <summary>
        /// Only .ics gets options; a null result tells the constructor to try contact and then
        /// mail. These loads skip local time-zone application and SMTP address checks.
        /// </summary>
        private static AppointmentLoadOptions getAppointmentLoadFormat(string filename)
        {
            var extension = Utils.GetLowercaseExtension(filename).ToLowerInvariant().Trim('.');
            if (extension == "ics")
            {
                return new AppointmentLoadOptions
                {
                    ApplyLocalTZ = false,
                    IgnoreSmtpAddressCheck = true
                };
            }
            return null;
        }

        public void RemoveMetadata()
        {
            //Do nothing
            //In Doc, Xl and PPT the RemoveMetadata method stamps certain values to empty string
            //In our case RemoveMetadata would remove the attachment
        }

        /// <summary>
        /// Only a mail message can be rendered. It is saved as MHTML with headers, an attachment
        /// outline, full addresses, and calendar and vCard rendering, then loaded by Aspose.Words
        /// and saved as PDF.
        /// </summary>
        public void SaveAsPdf(Stream str, PageSize pageSize)
        {
            if (_mailMessage != null)
            {
                using (var mem = new System.IO.MemoryStream())
                {
                    _mailMessage.Save(mem, new MhtSaveOptions()
                    {
                        MhtFormatOptions = MhtFormatOptions.WriteHeader | MhtFormatOptions.WriteOutlineAttachments |
                                           MhtFormatOptions.WriteCompleteEmailAddress | MhtFormatOptions.RenderCalendarEvent |
                                           MhtFormatOptions.RenderVCardInfo,
                        SkipInlineImages = false
                    });

                    // Rewinds the MHTML buffer so Aspose.Words reads it from the start.
                    mem.Position = 0;
                    var doc = new Aspose.Words.Document(
                        mem,
                        new Aspose.Words.Loading.LoadOptions
                        {
                            LoadFormat = Aspose.Words.LoadFormat.Mhtml,
                            ResourceLoadingCallback = new WordResouceLoadingCallback(true),
                        });
                    
                    doc.Save(str, Aspose.Words.SaveFormat.Pdf);

                    return;
                }
            }
            
            // Contacts and calendars reach these throws, including .msg items swapped in the
            // constructor. With nothing loaded, for example after Dispose, the call reports an
            // unsupported format.
            if (_contact != null)
            {
                throw new NotImplementedException("Mail Contact to PDF not implemented");
            }

            if (_calendar != null)
            {
                throw new NotImplementedException("Mail Calendar to PDF not implemented");
            }
            throw new Aspose.Email.FormatNotSupportedException("Not a mail message");
        }
    }
}
