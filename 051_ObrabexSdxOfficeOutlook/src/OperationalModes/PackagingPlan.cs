/*
 * Immutable holders that carry the inputs for building a package. They hold the recipients and
 * media restrictions the user chose, the DLP outcome with the selected data exchange mechanism,
 * and a plan that bundles both with the container.
 */
using System.Collections.Generic;
using Obrabex.Libraries.SwitchPackager;
using Obrabex.Libraries.SwitchPackager.SwitchPackages;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Container;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes
{
	internal class UserChosenMailProperties : IUserChosenMailProperties
	{
		public UserChosenMailProperties(IEnumerable<RecipientInfo> recipients, IMediaRestrictionProperties mediaProperties)
		{
			Recipients = recipients;
			MediaProperties = mediaProperties;
		}

		public IEnumerable<RecipientInfo> Recipients { get; }
		public IMediaRestrictionProperties MediaProperties { get; }
	}

	internal class DlpResponse : IDlpResponse
	{
		private readonly ActiveDEMInfo _activeDemInfo;

		public DlpResponse(ActiveDEMInfo activeDemInfo, DataExchangeMechanism selectedDeMechanism)
		{
			_activeDemInfo = activeDemInfo;
			SelectedMechanism = selectedDeMechanism;
		}

		/// <summary>
		/// A null ActiveDEMInfo makes both SecurityLabelId and Tags null rather than throwing.
		/// </summary>
		public string SecurityLabelId => _activeDemInfo?.SecurityLabelId;

		public IEnumerable<string> Tags => _activeDemInfo?.Tags;

		public DataExchangeMechanism SelectedMechanism { get; }
	}

	internal class PackageInfoCreationPlan : IPackageInfoCreationPlan
	{
		/// <summary>
		/// Stores the references exactly as given, with no null checks on any argument.
		/// </summary>
		public PackageInfoCreationPlan(IDlpResponse dlpReponse, IContainer container, IUserChosenMailProperties userChosenMailProperties)
		{
			DlpResponse = dlpReponse;
			Container = container;
			UserChosenMailProperties = userChosenMailProperties;
		}

		public IContainer Container { get; }
		public IUserChosenMailProperties UserChosenMailProperties { get; }
		public IDlpResponse DlpResponse { get; }
	}
}
