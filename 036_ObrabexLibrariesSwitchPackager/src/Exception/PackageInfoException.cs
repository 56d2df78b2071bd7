/*
 * Exception for package information errors, visible only inside this assembly, with message,
 * message-plus-inner and serialization constructors and no parameterless one.
 */
using System.Runtime.Serialization;

namespace Obrabex.Libraries.SwitchPackager.Exception;

internal class PackageInfoException : System.Exception
{
    public PackageInfoException(string message) : base(message)
    {
    }

    public PackageInfoException(string message, System.Exception innerException) : base(message, innerException)
    {
    }

    protected PackageInfoException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        
    }
}
