namespace Obrabex.Applications.SdxViewer.Context
{
    /// <summary>
    /// Application startup context
    /// </summary>
    /// <typeparam name="T">The model</typeparam>
    public interface IStartupContext<T>
    {
        /// <summary>
        /// Gets or sets the <see cref="T"/> model.
        /// </summary>
        /// <value>
        /// <see cref="T"/> model
        /// </value>
        T Model { get; set; }
    }
}
