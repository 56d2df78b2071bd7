using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Obrabex.ControlLibraries.PreviewPane.Tests")]
