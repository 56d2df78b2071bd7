/*
 * Carries a correlation id from WithCorrelationId onto a DialogResponse through the internal
 * Build, which writes Guid.Empty if no id was set.
 */
using System;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    public sealed class DialogCommonResponseBuilder
    {
        private Guid _correlationId;
        /// <summary>
        /// Private constructor, so instances come only from Create.
        /// </summary>
        private DialogCommonResponseBuilder() { }

        public static DialogCommonResponseBuilder Create()
        {
            return new DialogCommonResponseBuilder();
        }

        public DialogCommonResponseBuilder WithCorrelationId(Guid id)
        {
            _correlationId = id;
            return this;
        }

        internal void Build(DialogResponse message)
        {
            message.CorrelationId = _correlationId;
        }
    }
}
