namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Indicates the version of the ref safety rules the module was compiled with.
    /// </summary>
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal
    sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int version)
        {
            // The value is stored as passed in; this type does no checks on the range of the
            // version number.
            Version = version;
        }
    }
}
