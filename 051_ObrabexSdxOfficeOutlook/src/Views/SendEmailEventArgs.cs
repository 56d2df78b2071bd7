/*
 * Carries a MIME message, its location string and a Mode to send-email event handlers; all three
 * are set once in the constructor and cannot be changed from outside the class.
 */
using Obrabex.Sdx.Mail;
using System;

namespace Obrabex.Sdx.Office.Outlook.Views
{
public class SendEmailEventArgs : EventArgs
{
    public MimeMessage Message { get; private set; }

    public Mode Mode { get; private set; }

    public string MessageLocation { get; private set; }

    public SendEmailEventArgs(MimeMessage message, string messageLocation, Mode mode)
    {
        Message = message;
        MessageLocation = messageLocation;
        Mode = mode;
    }
}
}
