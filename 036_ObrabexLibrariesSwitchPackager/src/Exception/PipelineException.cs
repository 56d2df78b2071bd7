/*
 * Exception tied to a named pipeline: both public constructors store the pipeline name in
 * PipelineName next to the message and optional inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Obrabex.Libraries.SwitchPackager.Exception;

public class PipelineException : System.Exception
{
    public string PipelineName { get; }

    public PipelineException(string pipelineName, string message) : base(message)
    {
        PipelineName = pipelineName;
    }

    public PipelineException(string pipelineName, string message, System.Exception exception) : base(message, exception)
    {
        PipelineName = pipelineName;
    }

    /// <summary>
    /// PipelineName stays null after deserialization.
    /// </summary>
    protected PipelineException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        
    }
}
