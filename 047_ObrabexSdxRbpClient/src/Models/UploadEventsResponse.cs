/*
 * Reports how many events the upload request received.
 */
namespace Obrabex.Sdx.Rbp.Client.Models
{
    public class UploadEventsResponse
    {
        public int EventsReceived { get; set; }
    }
}
