/*
 * A FileRequest subclass with no members of its own that only forwards both constructors. The zip
 * writer uses it for file open, archive and stream writer requests.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.FileOperations.Requests;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals
{
    public class DiagnosticZipFileRequest<T1, T2> : FileRequest<T1, T2> where T2 : class
    {
        public DiagnosticZipFileRequest(T1 source, T2 parameter) : base(source, parameter)
        {
        }

        public DiagnosticZipFileRequest(T1 source) : base(source)
        {
        }
    }
}
