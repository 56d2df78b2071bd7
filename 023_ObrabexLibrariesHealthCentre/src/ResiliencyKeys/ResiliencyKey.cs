using Obrabex.Libraries.HealthCentre.Registry;

namespace Obrabex.Libraries.HealthCentre.ResiliencyKeys
{
    /// <summary>
    /// One registry value of Outlook's resiliency lists, as expected or as found.
    /// </summary>
    public sealed class ResiliencyKey
    {
        internal ResiliencyKey(ResiliencyKeyLocation location, string name, RegValueKind kind, object data)
        {
            Location = location;
            Name = name;
            Kind = kind;
            Data = data;
        }

        public ResiliencyKeyLocation Location { get; }

        public string Name { get; }

        public RegValueKind Kind { get; }

        public object Data { get; }

        public override string ToString() => $@"{Location}\{Name} ({Kind}) = {Data}";
    }
}
