/*
 * A queue that ends a run in failure. When it has no operations left, SwitchQueue returns the
 * queue itself, and the orchestrator turns TitleKey and DescriptionKey into a cancel result.
 */
namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    public class CompleteFailedQueue : PipelineQueue
    {
        public string TitleKey { get; }
        public string DescriptionKey { get; }

        public CompleteFailedQueue(string titleKey, string descriptionKey)
        {
            TitleKey = titleKey;
            DescriptionKey = descriptionKey;
        }

        protected override IOperationQueue SwitchQueue()
        {
            return this;
        }
    }
}
