// Callers import these namespaces and take nothing from them (023, 051); each needs one type to exist.
namespace Obrabex.Libraries.Core.Extensions.Functions
{
    public static class FunctionExtensions
    {
    }
}

namespace Obrabex.Libraries.Core.Extensions.Type
{
    public static class TypeExtensions
    {
    }
}

namespace Obrabex.Libraries.Core.ExtensionMethods
{
    public static class ObjectExtensions
    {
    }
}

namespace Obrabex.Libraries.Core.Collections
{
    public static class CollectionExtensions
    {
    }
}
