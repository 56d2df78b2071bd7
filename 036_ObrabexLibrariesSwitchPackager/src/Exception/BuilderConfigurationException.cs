/*
 * Exception for builder configuration errors that can carry a second string, MissingWith,
 * alongside the message.
 */
using System;
using System.Runtime.Serialization;

namespace Obrabex.Libraries.SwitchPackager.Exception;

[Serializable]
public class BuilderConfigurationException : System.Exception
{
    private readonly string _withMissing;
    public BuilderConfigurationException()
    {
    }

    public BuilderConfigurationException(string message) : base(message)
    {
    }

    public BuilderConfigurationException(string message, System.Exception inner)
        : base(message, inner)
    {
    }

    /// <summary>
    /// Only this constructor fills MissingWith; the others leave it null unless a caller sets it
    /// afterwards through the public setter.
    /// </summary>
    public BuilderConfigurationException(string message, string withMissing) : base(message)
    {
        MissingWith = withMissing;
    }

    protected BuilderConfigurationException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }

    public string MissingWith { get; set; }
}
