/*
 * Turns package properties and a container into a DEMSelectionParameters object. It copies the
 * message fields, adds environment flags for recipient-expansion trouble and large attachments,
 * sums the file sizes, and attaches the scorer, the policy's file list, the location callback and
 * the tags.
 */
using System.Linq;
using Obrabex.Libraries.DemProcessor.Models;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Container;

namespace Obrabex.Libraries.DemProcessor.Factories
{
	public sealed class ParametersConfigurationFactory
	{
		private readonly IRequirePolicyInformation _requirePolicyInformation;

		public ParametersConfigurationFactory(IRequirePolicyInformation requirePolicyInformation)
		{
			_requirePolicyInformation = requirePolicyInformation;
		}

		public DEMSelectionParameters CreateDemSelectionParameters(IPackagePropertiesModel packagePropertiesModel, IContainer container, IScoreCalculator scoreCalculator, DEMSelectionParameters.GetOriginalLocationCallback getOriginalLocationCallback)
		{
			// Recipients and PersistentTags are copied into arrays with ToArray, so a null
			// sequence throws here.
			var parameters = new DEMSelectionParameters
			{
				Application = DEMApplication.SDX2,
				Product = DEMProduct.Default,
				SecurityLabelId = packagePropertiesModel.SecurityLabelId,
				Subject = packagePropertiesModel.Subject,
				HasRestrictions = packagePropertiesModel.HasRestrictions,
				Recipients = packagePropertiesModel.Recipients.ToArray(),
				EnvironmentFlags = EnvironmentFlags.ContainsDlpFalsePositiveHashes,
				From = packagePropertiesModel.From,
				EmailBody = packagePropertiesModel.EmailBody,
				
			};

			// Only TimeOut and Failed add a flag. Complete and Cancelled leave the flags as
			// ContainsDlpFalsePositiveHashes alone.
			switch (packagePropertiesModel.RecipientExpansion)
			{
				case RecipientExpansionState.TimeOut:
					parameters.EnvironmentFlags |= EnvironmentFlags.RecipientExpansionTimeout;
					break;
				case RecipientExpansionState.Failed:
					parameters.EnvironmentFlags |= EnvironmentFlags.RecipientExpansionFailed;
					break;
			}

			if (packagePropertiesModel.IsLargeFileAttachment)
			{
				parameters.EnvironmentFlags |= EnvironmentFlags.LargeFileAttachment;
			}

			// Walks every entry under the root and keeps file nodes that have a known uncompressed
			// length.
			var files = container.Root.EntriesRecursive.OfType<IFileNode>().Where(file => file.LengthUncompressed != null);

			// Each length is added onto Size. For example, files of 100 and 250 bytes add 350, and
			// a file whose length is null adds nothing.
			foreach (var file in files)
			{
				if (file.LengthUncompressed != null) parameters.Size += (long)file.LengthUncompressed;
			}

			var demPolicy = _requirePolicyInformation.DemPolicy;
			parameters.ScoreCalculator = scoreCalculator;
			// The file list comes from the DEM policy and is built from the subject, the body and
			// the container's contents.
			parameters.FileList = demPolicy.CreateScoreFileList(packagePropertiesModel.Subject, packagePropertiesModel.EmailBody, container);
			parameters.GetOriginalLocation = getOriginalLocationCallback;
			parameters.TagList = packagePropertiesModel.PersistentTags.ToArray();
			
			return parameters;
		}
	}
}
