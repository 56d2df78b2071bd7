// Callers (034, 051) import these namespaces and take no type from them; each needs one type to exist.
namespace Obrabex.Libraries.TaskManager.Extensions { internal static class NamespaceMarker { } }

namespace Obrabex.Libraries.TaskManager.Models { internal static class NamespaceMarker { } }

namespace Obrabex.Libraries.TaskManager.TaskMonitor { internal static class NamespaceMarker { } }

namespace Obrabex.Libraries.TaskManager.Tasks.Extension { internal static class NamespaceMarker { } }
