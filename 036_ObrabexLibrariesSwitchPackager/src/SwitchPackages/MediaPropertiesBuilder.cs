/*
 * Fills one MediaProperties object from a security label and the user's media restriction
 * settings. Each With call overwrites fields on the single instance that Build returns.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Libraries.SwitchPackager.SwitchPackages
{
    internal class MediaPropertiesBuilder
    {
        private readonly MediaProperties _mediaProperties;

        private MediaPropertiesBuilder()
        {
            _mediaProperties = new MediaProperties();
        }
        public static MediaPropertiesBuilder Create() => new MediaPropertiesBuilder();

        public MediaPropertiesBuilder WithLabel(SecurityLabel label)
        {
            // A null label, such as one from an unmatched id, gives empty strings for both the
            // label name and the id, never nulls.
            _mediaProperties.SecurityLabelName = label != null ? label.Name : string.Empty;
            _mediaProperties.SecurityLabelId = label != null ? label.Id : string.Empty;
            return this;
        }

        public MediaPropertiesBuilder WithProperties(IMediaRestrictionProperties mediaProperties)
        {
            // Only the burning time, the not-before and not-after window and the description are
            // copied.
            _mediaProperties.BurningUtc = mediaProperties.BurningUtc;
            _mediaProperties.NotBeforeUtc = mediaProperties.NotBeforeUtc;
            _mediaProperties.NotAfterUtc = mediaProperties.NotAfterUtc;
            _mediaProperties.Description = mediaProperties.Description;
            return this;
        }

        public MediaProperties Build() => _mediaProperties;
    }
}
