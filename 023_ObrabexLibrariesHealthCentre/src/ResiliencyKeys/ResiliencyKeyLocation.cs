using Obrabex.Libraries.HealthCentre.Registry;

namespace Obrabex.Libraries.HealthCentre.ResiliencyKeys
{
    /// <summary>
    /// A registry key: its hive and the path below it. ToString gives the full key name.
    /// </summary>
    public sealed class ResiliencyKeyLocation
    {
        public ResiliencyKeyLocation(RegHive hive, string path)
        {
            Hive = hive;
            Path = path;
        }

        public RegHive Hive { get; }

        public string Path { get; }

        public override string ToString() =>
            (Hive == RegHive.CurrentUser ? "HKEY_CURRENT_USER" : "HKEY_LOCAL_MACHINE") + "\\" + Path;
    }
}
