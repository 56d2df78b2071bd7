/*
 * Builds a DlpErrorMessage in two layers. Create returns the builder typed as
 * IRequireCommonMessageBuilder, and WithCommonBuilder attaches the shared-field builder, using a
 * fresh one if null is passed. WithVersion and WithException then fill the error fields, and Build
 * applies the common fields and returns the message.
 */
using System;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    public sealed class DlpErrorMessageBuilder : IRequireCommonMessageBuilder<DlpErrorMessageBuilder>
    {
        private DialogCommonMessageBuilder _builder;
        private readonly DlpErrorMessage _message = new DlpErrorMessage();
        private DlpErrorMessageBuilder() { }

        public DlpErrorMessageBuilder WithCommonBuilder(DialogCommonMessageBuilder messageBuilder)
        {
            _builder = messageBuilder ?? DialogCommonMessageBuilder.Create();
            return this;
        }
        
        public static IRequireCommonMessageBuilder<DlpErrorMessageBuilder> Create()
        {
            return new DlpErrorMessageBuilder();
        }

        public DlpErrorMessageBuilder WithVersion(string version)
        {
            _message.Version = version ?? "";
            return this;
        }
        
        public DlpErrorMessageBuilder WithException(Exception exception)
        {
            _message.Exception = exception ?? new Exception();
            return this;
        }

        /// <summary>
        /// WithCommonBuilder must run first, since _builder starts null. Every Build call returns
        /// the same message instance.
        /// </summary>
        public DlpErrorMessage Build()
        {
            _builder.Build(_message);
            return _message;
        }
    }

}
