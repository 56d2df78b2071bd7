/*
 * Plain exception type with message, message-plus-inner and serialization constructors; being its
 * own type, callers can catch it apart from other failures.
 */
using System;
using System.Runtime.Serialization;

namespace Obrabex.Libraries.SwitchPackager.Exception;

public class UserCancelledDlpException : System.Exception
{
    public UserCancelledDlpException(string message) : base(message)
    {
    }

    public UserCancelledDlpException(string message, System.Exception innerException) : base(message, innerException)
    {
    }

    protected UserCancelledDlpException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        
    }
}
