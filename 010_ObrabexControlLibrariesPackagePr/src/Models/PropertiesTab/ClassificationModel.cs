/*
 * Immutable classification choice. Name is the formatted label text. Id is the policy label id,
 * which UpdateMediaPropertiesModel sends back as SecurityLabelId.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obrabex.ControlLibraries.PackageProperties.Models.PropertiesTab
{
    [ExcludeFromCodeCoverage]
    public sealed class ClassificationModel
    {
        public ClassificationModel(
            string name,
            string description,
            string id
            )
        {
            Name = name;
            Description = description;
            Id = id;
        }

        public string Name { get; }

        public string Description { get; }

        public string Id { get; }
    }
}
