using System.Runtime.CompilerServices;

namespace Obrabex.Libraries.Core
{
    /// <summary>
    /// Where a fault was raised; the compiler fills in the caller's member, file and line.
    /// </summary>
    public sealed class FaultSource
    {
        private FaultSource(string memberName, string sourceFilePath, int sourceLineNumber)
        {
            MemberName = memberName;
            SourceFilePath = sourceFilePath;
            SourceLineNumber = sourceLineNumber;
        }

        public string MemberName { get; }

        public string SourceFilePath { get; }

        public int SourceLineNumber { get; }

        public static FaultSource Create(
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0) =>
            new FaultSource(memberName, sourceFilePath, sourceLineNumber);
    }
}
