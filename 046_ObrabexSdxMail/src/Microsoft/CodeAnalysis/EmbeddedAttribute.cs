namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Indicates that the specified symbol was brought into the compilation in source code form 
    /// (i.e. as embedded source types).
    /// </summary>
#if MICROSOFT_CODEANALYSIS_EMBEDDEDATTRIBUTE_PUBLIC
    public
#else
    internal
#endif
    sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
