namespace Obrabex.Applications.SdxViewer.Context
{
    /// <inheritdoc />
    internal sealed class StartupContext<T> : IStartupContext<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StartupContext{T}"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        public StartupContext(T model)
        {
            // The model may be replaced later through the settable property.
            Model = model;
        }

        /// <inheritdoc />
        public T Model { get; set; }
    }
}
