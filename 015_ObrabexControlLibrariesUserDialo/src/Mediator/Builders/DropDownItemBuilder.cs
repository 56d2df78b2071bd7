using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    /// <summary>
    /// Builds a <see cref="DropDownItem"/>
    /// </summary>
    public sealed class DropDownItemBuilder
    {
        /// <summary>
        /// Holds no common builder, so Build returns the item exactly as the setters left it.
        /// </summary>
        private readonly DropDownItem _message = new DropDownItem();

        private DropDownItemBuilder()
        {
        }

        /// <summary>
        /// Factory method to create the builder
        /// </summary>
        /// <returns>An instance of the <see cref="DropDownItemBuilder"/></returns>
        public static DropDownItemBuilder Create()
        {
            // Returns the concrete builder, since an item has no common step to enforce.
            return new DropDownItemBuilder();
        }

        /// <summary>
        /// Sets the image of the item
        /// </summary>
        /// <param name="image">The image data</param>
        /// <returns><see cref="DropDownItemBuilder"/></returns>
        public DropDownItemBuilder WithImage(byte[] image)
        {
            // Null becomes an empty array, so the image is never null. An empty array means no
            // image data.
            _message.Image = image ?? new byte[0];
            return this;
        }

        /// <summary>
        /// Sets the name of the item
        /// </summary>
        /// <param name="name">The name of the item</param>
        /// <returns><see cref="DropDownItemBuilder"/></returns>
        public DropDownItemBuilder WithName(string name)
        {
            // Null becomes an empty string.
            _message.Name = name ?? "";
            return this;
        }

        /// <summary>
        /// Sets the description of the item
        /// </summary>
        /// <param name="description">The item of the string</param>
        /// <returns><see cref="DropDownItemBuilder"/></returns>
        public DropDownItemBuilder WithDescription(string description)
        {
            _message.Description = description ?? "";
            return this;
        }

        /// <summary>
        /// Sets the id of the item
        /// </summary>
        /// <param name="id">The id of the item</param>
        /// <returns><see cref="DropDownItemBuilder"/></returns>
        public DropDownItemBuilder WithId(string id)
        {
            // A null id becomes an empty string. Because the message builders also default
            // DefaultItemId to an empty string, that default can match an item built with a null
            // id.
            _message.Id = id ?? "";
            return this;
        }

        /// <summary>
        /// Builds and returns the <see cref="DropDownItem"/>
        /// </summary>
        /// <returns>The <see cref="DropDownItem"/></returns>
        public DropDownItem Build()
        {
            // Returns the same instance on every call, so further setter calls also change items
            // that were already built.
            return _message;
        }
    }
}
