using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    /// <summary>
    /// Builds a <see cref="DlpSecurityMessage"/>
    /// </summary>
    public class DlpSecurityMessageBuilder : IRequireCommonMessageBuilder<DlpSecurityMessageBuilder>
    {
        /// <summary>
        /// The message is created once per builder, and Build returns this same instance each time,
        /// so a builder should produce only one message.
        /// </summary>
        private readonly DlpSecurityMessage _dlpSecurityMessage;
        private DialogCommonMessageBuilder _builder;

        /// <summary>
        /// The constructor is private so callers must go through Create, which returns the
        /// interface that only offers WithCommonBuilder first.
        /// </summary>
        private DlpSecurityMessageBuilder()
        {
            _dlpSecurityMessage = new DlpSecurityMessage();
        }

        /// <summary>
        /// Assigns the <see cref="DialogCommonMessageBuilder"/> to use
        /// </summary>
        /// <param name="messageBuilder">The builder</param>
        /// <returns>The <see cref="DlpSecurityMessageBuilder"/></returns>
        public DlpSecurityMessageBuilder WithCommonBuilder(DialogCommonMessageBuilder messageBuilder)
        {
            // Passing null still gives a usable common builder, so Build always has one once this
            // has been called.
            _builder = messageBuilder ?? DialogCommonMessageBuilder.Create();
            return this;
        }

        /// <summary>
        /// Factory method to create the builder
        /// </summary>
        /// <returns>An instance of the <see cref="DlpSecurityMessageBuilder"/></returns>
        public static IRequireCommonMessageBuilder<DlpSecurityMessageBuilder> Create()
        {
            // Returns the interface so the common builder has to be assigned before any other
            // setter can be chained.
            return new DlpSecurityMessageBuilder();
        }

        /// <summary>
        /// Assigns the drop down items
        /// </summary>
        /// <param name="defaultId">The default item</param>
        /// <param name="items">The items to assign</param>
        /// <returns>The <see cref="DlpSecurityMessageBuilder"/></returns>
        public DlpSecurityMessageBuilder WithDropDownItems(string defaultId, IEnumerable<DropDownItem> items)
        {
            _dlpSecurityMessage.DropDownItems.Items = items ?? new List<DropDownItem>();
            _dlpSecurityMessage.DropDownItems.DefaultItemId = defaultId ?? "";
            // The drop down is shown only when at least one item was given. A null or empty list
            // leaves it hidden, and the listener then shows matches only.
            _dlpSecurityMessage.ShowDropDown = _dlpSecurityMessage.DropDownItems.Items.Any();
            return this;
        }

        /// <summary>
        /// Builds and returns the <see cref="DlpSecurityMessage"/>
        /// </summary>
        /// <returns>The <see cref="DlpSecurityMessage"/></returns>
        public DlpSecurityMessage Build()
        {
            // The common fields are written onto the same message before it is returned. This
            // needs WithCommonBuilder to have been called first.
            _builder.Build(_dlpSecurityMessage);
            return _dlpSecurityMessage;
        }
    }
}
