namespace Obrabex.Libraries.Diagnostics;

/// <summary>Traces an event code of any enum type with its format arguments.</summary>
public interface ITraceWrapper
{
    void Trace<TEventCode>(TEventCode code, params object[] arguments) where TEventCode : struct;
}
