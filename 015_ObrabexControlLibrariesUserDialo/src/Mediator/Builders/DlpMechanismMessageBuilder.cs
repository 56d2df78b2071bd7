/*
 * Builds a DlpMechanismMessage. After Create and WithCommonBuilder, WithDropDownItems sets the
 * drop-down item list, and Build copies the shared fields onto the same message and returns it.
 */
using System.Collections.Generic;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    public sealed class DlpMechanismMessageBuilder : IRequireCommonMessageBuilder<DlpMechanismMessageBuilder>
    {
        private DialogCommonMessageBuilder _builder;
        private readonly DlpMechanismMessage _message = new DlpMechanismMessage();
        
        private DlpMechanismMessageBuilder() { }
        
        public DlpMechanismMessageBuilder WithCommonBuilder(DialogCommonMessageBuilder messageBuilder)
        {
            _builder = messageBuilder ?? DialogCommonMessageBuilder.Create();
            return this;
        }
        
        public static IRequireCommonMessageBuilder<DlpMechanismMessageBuilder> Create()
        {
            return new DlpMechanismMessageBuilder();
        }

        public DlpMechanismMessageBuilder WithDropDownItems(IEnumerable<DropDownItem> items)
        {
            // Null becomes an empty list. This builder leaves DefaultItemId on DropDownItems
            // unset.
            _message.DropDownItems.Items = items ?? new List<DropDownItem>();
            return this;
        }

        public DlpMechanismMessage Build()
        {
            // Needs WithCommonBuilder to have been called, since _builder starts null.
            _builder.Build(_message);
            return _message;
        }
    }
}
