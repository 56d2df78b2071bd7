namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    /// <summary>
    /// Defines a builder interface which requires the common response builder.
    /// </summary>
    public interface IRequireCommonResponseBuilder<out T>
    {
        /// <summary>
        /// Adds in the common response builder.
        /// </summary>
        /// <param name="messageBuilder">The common response builder.</param>
        /// <returns>an instance of <typeparamref name="T"/>.</returns>
        T WithCommonBuilder(DialogCommonResponseBuilder messageBuilder);
    }
}
