// Callers import these two namespaces and take no type from them; each holds one placeholder so the using lines resolve.
namespace Obrabex.Libraries.SessionRequirements.Analytics
{
    public static class AnalyticsRequirements { }
}

namespace Obrabex.Libraries.SessionRequirements.Shared
{
    public static class SharedRequirements { }
}
