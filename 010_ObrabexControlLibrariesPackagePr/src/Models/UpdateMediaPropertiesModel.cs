/*
 * Turns an edited PropertiesTabModel into the media id and MediaProperties sent to the update
 * call.
 */
using System;
using System.Linq;
using Obrabex.ControlLibraries.PackageProperties.Models.PropertiesTab;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.ControlLibraries.PackageProperties.Models
{
    public sealed class UpdateMediaPropertiesModel
    {
        public UpdateMediaPropertiesModel(MediaId mediaId, PropertiesTabModel propertiesTabModel)
        {
            MediaId = mediaId;
            // Status is not carried over.
            MediaProperties = new MediaProperties
            {
                Description = propertiesTabModel.Subject,
                TagList = propertiesTabModel.Tags?.Split(';').Select(s => s.Trim()).Where(x => x.Length > 0).ToArray(),
                NotBeforeUtc = propertiesTabModel.ValidFromEnabled ? propertiesTabModel.ValidFrom.ToUniversalTime() : (DateTime?)null,
                NotAfterUtc = propertiesTabModel.ValidUntilEnabled ? propertiesTabModel.ValidUntil.ToUniversalTime() : (DateTime?)null,
                SecurityLabelId = propertiesTabModel.SelectedClassification?.Id,
                SecurityLabelName = propertiesTabModel.SelectedClassification?.Name,
            };
        }

        public MediaId MediaId { get; set; }

        public MediaProperties MediaProperties { get; set; }
    }
}
