/*
 * Reports how many messages were inserted, with an optional warning.
 */
namespace Obrabex.Sdx.Rbp.Client.Models
{
    public class PutMessageResponse
    {
        public int InsertedCount { get; set; }
        public string Warning { get; set; }
    }
}
