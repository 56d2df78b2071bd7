namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    /// <summary>
    /// Marker for the mail item a pipeline runs on; hosts cast it to their own wrapper types.
    /// </summary>
    public interface IPipelineMailItem
    {
    }
}
