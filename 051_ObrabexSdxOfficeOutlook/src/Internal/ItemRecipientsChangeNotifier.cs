/*
 * Turns an item's recipients into one string of type:address pairs and, on a thread-pool timer,
 * compares it with the previous string. When the string differs, the notifier tells the optional
 * history first and then the subscribers. Start must come first: it records the starting list, so
 * the first tick fires only on a real change. Dispose stops the ticks.
 */
using Microsoft.Office.Interop.Outlook;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using System;
using System.Linq;
using System.Threading;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// Polls a wrapped item's recipients at a fixed interval and raises RecipientsChanged when the
    /// list (type and address of each) differs from the last poll.
    /// </summary>
    internal sealed class ItemRecipientsChangeNotifier : IDisposable
    {
        private readonly ISdxWrapper _wrapper;
        private readonly TimeSpan _interval;
        private readonly RecipientHistory _history;
        private Timer _timer;
        private string _last;

        public ItemRecipientsChangeNotifier(ISdxWrapper wrapper, TimeSpan interval, RecipientHistory history = null)
        {
            _wrapper = wrapper;
            _interval = interval;
            _history = history;
        }

        public event EventHandler RecipientsChanged;

        public void Start()
        {
            _last = Snapshot();
            // The first tick comes one interval after Start and then every interval after that, on
            // thread-pool threads.
            _timer = new Timer(_ => Poll(), null, _interval, _interval);
        }

        internal void Poll()
        {
            var current = Snapshot();
            if (current == _last)
            {
                return;
            }

            _last = current;
            _history?.RecipientsChanged();
            RecipientsChanged?.Invoke(_wrapper, EventArgs.Empty);
        }

        private string Snapshot()
        {
            var recipients = _wrapper?.Item switch
            {
                MailItem mail => mail.Recipients,
                AppointmentItem appointment => appointment.Recipients,
                _ => null
            };

            // Any other item type, or no wrapper, gives the empty string, so such an item never
            // raises a change.
            return recipients == null
                ? string.Empty
                : string.Join(";", recipients.Cast<Recipient>().Select(r => r.Type + ":" + r.Address));
        }

        public void Dispose()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
