/*
 * Builds the expansion context and performs Dlp, then finishes with a CompleteQueue carrying the
 * ActiveDemInfo of the DemInfo resolved from pipeline data at that point.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.DataContracts;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Queues
{
	internal class BackgroundDlpQueue : PipelineQueue
	{
		private readonly IProvidePipelineData _dataProvider;

		public BackgroundDlpQueue(IProvidePipelineData dataProvider)
		{
			_dataProvider = dataProvider;

			Queue.Enqueue(nameof(Operations.PreDlp.CreateExpansionContextPipelineOperation));
			Queue.Enqueue(nameof(Operations.DlpOperations.PerformDlpPipelineOperation));
		}

		protected override IOperationQueue SwitchQueue()
		{
			var demInfo = _dataProvider.Resolve<DemInfo>();
			return new CompleteQueue(demInfo.ActiveDemInfo);
		}
	}
}
