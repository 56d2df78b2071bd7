using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    /// <summary>
    /// Builds a <see cref="DlpTagRequestMessage"/>
    /// </summary>
    public class DlpTagRequestMessageBuilder : IRequireCommonMessageBuilder<DlpTagRequestMessageBuilder>
    {
        /// <summary>
        /// A single message per builder. Calling Build again returns the same object, with any
        /// later changes applied to it.
        /// </summary>
        private readonly DlpTagRequestMessage _dlpTagRequestMessage;
        private DialogCommonMessageBuilder _builder;

        /// <summary>
        /// Private so that creation goes through Create and the common builder step.
        /// </summary>
        private DlpTagRequestMessageBuilder()
        {
            _dlpTagRequestMessage = new DlpTagRequestMessage();
        }

        /// <summary>
        /// Assigns the <see cref="DialogCommonMessageBuilder"/> to use
        /// </summary>
        /// <param name="messageBuilder">The builder</param>
        /// <returns>The <see cref="DlpTagRequestMessageBuilder"/></returns>
        public DlpTagRequestMessageBuilder WithCommonBuilder(DialogCommonMessageBuilder messageBuilder)
        {
            // A null argument falls back to a fresh common builder, so Build never receives a null
            // one after this call.
            _builder = messageBuilder ?? DialogCommonMessageBuilder.Create();
            return this;
        }

        /// <summary>
        /// Factory method to create the builder
        /// </summary>
        /// <returns>An instance of the <see cref="DlpTagRequestMessageBuilder"/></returns>
        public static IRequireCommonMessageBuilder<DlpTagRequestMessageBuilder> Create()
        {
            // The returned interface exposes only WithCommonBuilder, so the common settings are
            // always supplied before the message-specific ones.
            return new DlpTagRequestMessageBuilder();
        }

        /// <summary>
        /// Assigns the drop down items
        /// </summary>
        /// <param name="defaultId">The default item</param>
        /// <param name="items">The items to assign</param>
        /// <returns>The <see cref="DlpTagRequestMessageBuilder"/></returns>
        public DlpTagRequestMessageBuilder WithDropDownItems(string defaultId, IEnumerable<DropDownItem> items)
        {
            _dlpTagRequestMessage.DropDownItems.Items = items ?? new List<DropDownItem>();
            _dlpTagRequestMessage.DropDownItems.DefaultItemId = defaultId ?? "";
            // ShowDropDown follows the item list. An empty or null list turns the drop down off,
            // and the default id stays an empty string.
            _dlpTagRequestMessage.ShowDropDown = _dlpTagRequestMessage.DropDownItems.Items.Any();
            return this;
        }

        /// <summary>
        /// Builds and returns the <see cref="DlpTagRequestMessage"/>
        /// </summary>
        /// <returns>The <see cref="DlpTagRequestMessage"/></returns>
        public DlpTagRequestMessage Build()
        {
            // Applies the shared settings to this message in place. WithCommonBuilder must have
            // run before this.
            _builder.Build(_dlpTagRequestMessage);
            return _dlpTagRequestMessage;
        }
    }
}
