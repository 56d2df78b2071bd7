/*
 * Exception the tokenizer throws when no matcher accepts the next character.
 */
namespace Obrabex.Applications.DocumentViewer.Internal
{
    using System;

    internal class PdxParserException : Exception
    {
        public PdxParserException(string message) : base(message) { }
    }
}
