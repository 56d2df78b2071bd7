/*
 * Mutable command-line holder; ParameterCount is stored as passed and is not derived from the
 * array's length.
 */
namespace Obrabex.Applications.SdxViewer.Models
{
    internal sealed class CommandLineModel
    {
        internal CommandLineModel(int count, string[] commandLine)
        {
            ParameterCount = count;
            FilenameSupplied = commandLine;
        }

        public int ParameterCount { get; set; }
        public string[] FilenameSupplied { get; set; }
    }
}
