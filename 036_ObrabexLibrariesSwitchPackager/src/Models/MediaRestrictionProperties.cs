/*
 * Immutable set of media restriction values fixed at construction. Either time bound may be null,
 * and the constructor does not check their order.
 */
using Obrabex.Libraries.SwitchPackager.SwitchPackages;
using System;

namespace Obrabex.Libraries.SwitchPackager.Models
{
    public class MediaRestrictionProperties(DateTime burningUtc, DateTime? notBeforeUtc, DateTime? notAfterUtc, string description) : IMediaRestrictionProperties
    {
        public DateTime BurningUtc { get; } = burningUtc;

        public DateTime? NotBeforeUtc { get; } = notBeforeUtc;

        public DateTime? NotAfterUtc { get; } = notAfterUtc;

        public string Description { get; } = description;
    }
}
