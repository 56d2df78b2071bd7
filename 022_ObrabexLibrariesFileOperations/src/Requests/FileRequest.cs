/*
 * Defines the request objects passed to IFileInteractions: Source holds the input, Parameter an
 * optional second argument, and OnSuccess and OnException the callbacks. Each callback defaults to
 * a no-op, so an unset one does nothing when invoked.
 */
using System;

namespace Obrabex.Libraries.FileOperations.Requests
{
    public abstract class FileRequest<T1, T2, T3> : FileRequest<T1, T2>
    {
        protected FileRequest(T1 request, T2 parameter) : base(request, parameter)
        {
        }

        /// <summary>
        /// Hides the inherited OnSuccess; which delegate a call reaches depends on the static type
        /// used to set and invoke it.
        /// </summary>
        public Action<T3> OnSuccess { get; set; } = result => { };
    }

    public abstract class FileRequest<T1, T2> : FileRequest<T1>
    {
        protected FileRequest(T1 source, T2 parameter) : base(source)
        {
            Parameter = parameter;
        }

        protected FileRequest(T1 source) : base(source)
        {
        }

        public T2 Parameter { get; }

        public Action<T2> OnSuccess { get; set; } = result => { };
    }

    public abstract class FileRequest<T1>
    {
        protected FileRequest(T1 source)
        {
            Source = source;
        }

        public T1 Source { get; }

        public Action OnSuccess { get; set; } = () => { };

        public Action<Exception> OnException { get; set; } = exception => { };
    }
}
