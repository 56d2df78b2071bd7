/*
 * Immutable name, description and id of a classification; PackagePropertiesService matches this id
 * against the policy's labels.
 */
namespace Obrabex.Applications.SdxViewer.Models
{
    public sealed class ClassificationModel
    {
        public ClassificationModel(string name, string description, string id)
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
