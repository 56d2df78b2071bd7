/*
 * Exception for package creation failures carrying a message and an optional inner exception; with
 * no parameterless constructor, every public constructor takes a message.
 */
using System;
using System.Runtime.Serialization;

namespace Obrabex.Libraries.SwitchPackager.Exception;

public class SwitchPackageCreatorException : System.Exception
{
    public SwitchPackageCreatorException(string message) : base(message)
    {
    }

    public SwitchPackageCreatorException(string message, System.Exception innerException) : base(message, innerException)
    {
    }

    protected SwitchPackageCreatorException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        
    }
}
