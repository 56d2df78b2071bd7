namespace Obrabex.Sdx.Office.Outlook.Send.Abstractions
{
    using System;
    using System.Runtime.InteropServices;

    using Obrabex.Sdx.Office.Outlook.Diagnostics;

    using O = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Recipient collection abstraction
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    internal sealed class RecipientsAbstraction : IRecipientsAbstraction, IDisposable
    {
        private bool _disposedValue;

        private O.Recipients _recipients;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecipientsAbstraction"/> class.
        /// </summary>
        /// <param name="recipients">The recipients.</param>
        private RecipientsAbstraction(O.Recipients recipients)
        {
            // This instance takes ownership of the COM collection reference and releases it in
            // Dispose.
            this._recipients = recipients;
        }

        /// <summary>
        /// Creates the with recipients.
        /// </summary>
        /// <param name="recipients">The recipients.</param>
        /// <returns>An abstraction of the provided recipients</returns>
        public static RecipientsAbstraction CreateWithRecipients(O.Recipients recipients) => new RecipientsAbstraction(recipients);

        /// <summary>
        /// Adds the specified recipient.
        /// </summary>
        /// <param name="recipient">The email address.</param>
        public IRecipientAbstraction Add(string recipient)
        {
            // Throws once the instance is disposed, because Dispose clears the collection
            // reference.
            return RecipientAbstraction.CreateFromRecipient(this._recipients.Add(recipient));
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Makes Dispose idempotent, so the COM object is never released twice and null is
            // never passed to ReleaseComObject.
            if (!this._disposedValue)
            {
                if (disposing)
                {
                    // The returned value is the remaining reference count of the runtime callable
                    // wrapper; tracing it shows whether the object is still held elsewhere.
                    int @ref = Marshal.ReleaseComObject(this._recipients);
                    Globals.SwitchAddin.Trace(AddinEventIds.ComItemReleasing2, "Recipients", @ref);
                    this._recipients = null;
                }

                this._disposedValue = true;
            }
        }
    }
}
