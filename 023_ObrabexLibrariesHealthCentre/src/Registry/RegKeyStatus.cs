namespace Obrabex.Libraries.HealthCentre.Registry
{
    /// <summary>
    /// State of a checked registry value; Name is the text the report shows.
    /// </summary>
    public sealed class RegKeyStatus
    {
        public static readonly RegKeyStatus Missing = new RegKeyStatus(nameof(Missing));
        public static readonly RegKeyStatus Misconfigured = new RegKeyStatus(nameof(Misconfigured));
        public static readonly RegKeyStatus ConfiguredAsExpected = new RegKeyStatus(nameof(ConfiguredAsExpected));

        private RegKeyStatus(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }
}
