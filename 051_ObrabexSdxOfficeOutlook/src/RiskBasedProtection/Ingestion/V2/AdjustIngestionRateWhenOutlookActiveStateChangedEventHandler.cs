/*
 * Switches the V2 ingestion rate when Outlook's active state changes: throttled while Outlook is
 * active, full speed while it is not.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Sdx.Office.Outlook.Events;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2
{
    internal sealed class AdjustIngestionRateWhenOutlookActiveStateChangedEventHandler : INotificationHandler<OutlookActiveStateChangedEvent>
    {
        private readonly IIngestionRateAdjuster _ingestionRateAdjuster;

        public AdjustIngestionRateWhenOutlookActiveStateChangedEventHandler(IIngestionRateAdjuster ingestionRateAdjuster)
        {
            _ingestionRateAdjuster = ingestionRateAdjuster;
        }

        public Task Handle(OutlookActiveStateChangedEvent notification, CancellationToken cancellationToken)
        {
            if (notification.IsActive)
            {
                _ingestionRateAdjuster.SetIngestionRate(new ThrottledIngestionRate());
            }
            else
            {
                // The full-speed rate takes its CreatedTime before the 3 second wait, and the
                // controller drops any rate that is not newer than its current one. If a rate with
                // a later CreatedTime is set during the wait, this one is discarded. The handler
                // returns at once and does not wait for this task.
                Task.Factory.StartNew(() =>
                {
                    var rate = new FullSpeedIngestionRate();
                    // Small wait on full rate to allow for any watch or search events to enqueue records to ingest.
                    Thread.Sleep(3000);
                    _ingestionRateAdjuster.SetIngestionRate(rate);
                });
            }
            return Task.CompletedTask;
        }
    }
}
