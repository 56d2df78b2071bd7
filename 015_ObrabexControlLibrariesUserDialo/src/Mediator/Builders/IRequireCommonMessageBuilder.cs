namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    /// <summary>
    /// Defines a builder interface for requiring the common builder.
    /// </summary>
    public interface IRequireCommonMessageBuilder<out T>
    {
        /// <summary>
        /// Adds the common information builder.
        /// </summary>
        /// <param name="messageBuilder">The builder.</param>
        /// <returns>an instance of <typeparamref name="T"/>.</returns>
        T WithCommonBuilder(DialogCommonMessageBuilder messageBuilder);
    }
}
