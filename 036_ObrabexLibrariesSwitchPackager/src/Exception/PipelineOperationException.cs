/*
 * Exception for an operation inside a named pipeline, shaped like PipelineException but a separate
 * type, so catch blocks can handle the two apart.
 */
using System;
using System.Runtime.Serialization;

namespace Obrabex.Libraries.SwitchPackager.Exception;

public class PipelineOperationException : System.Exception
{
    public string PipelineName { get; }

    public PipelineOperationException(string pipelineName, string message) : base(message)
    {
        PipelineName = pipelineName;
    }

    public PipelineOperationException(string pipelineName, string message, System.Exception exception) : base(message, exception)
    {
        PipelineName = pipelineName;
    }

    /// <summary>
    /// Restores only base data; PipelineName is null afterwards.
    /// </summary>
    protected PipelineOperationException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        
    }
}
