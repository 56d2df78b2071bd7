/*
 * Exception for a pipeline context entry that records in ContextItem the Type of the item
 * involved, next to the message and an optional inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Obrabex.Libraries.SwitchPackager.Exception;

public class PipelineContextException : System.Exception
{
    public Type ContextItem { get; }

    public PipelineContextException(Type contextItem, string message) : base(message)
    {
        ContextItem = contextItem;
    }

    public PipelineContextException(Type contextItem, string message, System.Exception exception) : base(message, exception)
    {
        ContextItem = contextItem;
    }

    /// <summary>
    /// Deserialization restores only the base exception data, so ContextItem is null afterwards.
    /// </summary>
    protected PipelineContextException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        
    }
}
