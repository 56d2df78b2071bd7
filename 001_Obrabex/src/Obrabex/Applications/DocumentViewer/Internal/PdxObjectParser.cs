/*
 * Turns a flat token array into a tree of parsed values. Parse wraps the tokens in a TokenReader
 * cursor. parseRecursive reads items until an array or dictionary closer or the end of the tokens,
 * and recurses on each opener so that nested structures come back as complete child arrays. An
 * opening parenthesis hands off to parseStringLiteral, which collects raw text up to the matching
 * close, and a forward slash hands off to parseName for the string token that follows. All helpers
 * share the one cursor, so each returns with it positioned just after what it consumed.
 */
namespace Obrabex.Applications.DocumentViewer.Internal
{
    #region File Imports ---------------------------------------------------------------------------

    using System;
    using System.Collections.Generic;

    #endregion

    internal class PdxObjectParser
    {
        public PdxObject[] Parse(Token[] tokens)
        {
            return parseRecursive(new TokenReader(tokens));
        }

        #region Private Methods ------------------------------------------------------------------------

        /// <summary>
        /// Returns the items of one level. A ']' or '&gt;&gt;' ends that level and hands its items
        /// back to the caller, which wraps them. For the tokens [ 1 2 ] the outer call sees '[',
        /// the inner call collects two numbers, skipping the whitespace, and returns on ']', and
        /// the outer call then adds Array(2).
        /// </summary>
        private PdxObject[] parseRecursive(TokenReader reader)
        {
            List<PdxObject> items = new List<PdxObject>();

            Token token = null;
            while ((token = reader.Next()) != null)
            {
                switch (token.Type)
                {
                    case TokenType.OpenParentheses:
                        items.Add(parseStringLiteral(reader));
                        break;

                    // A ')' that belongs to a literal is consumed inside parseStringLiteral, so
                    // one that reaches this loop has no opening '(' and stops parsing with an
                    // exception.
                    case TokenType.CloseParentheses:
                        throw new PdxParserException("Unexpected token ')' in input string");

                    case TokenType.OpenBracket:
                        items.Add(new PdxArray(parseRecursive(reader)));
                        break;

                    case TokenType.StartDictionary:
                        items.Add(new PdxDictionary(parseRecursive(reader)));
                        break;

                    case TokenType.CloseBracket:
                        return items.ToArray();

                    case TokenType.EndDictionary:
                        return items.ToArray();

                    case TokenType.String:
                        items.Add(new PdxString(token.Value));
                        break;

                    case TokenType.Reference:
                        items.Add(new PdxReference(token.Value));
                        break;

                    case TokenType.Number:
                        items.Add(PdxNumber.Parse(token.Value));
                        break;

                    case TokenType.ForwardSlash:
                        items.Add(parseName(reader));
                        break;

                    // Whitespace only separates tokens and adds no item.
                    case TokenType.WhiteSpace:
                        break;

                    // Any other type, such as EndOfLine or a bare BackSlash, is written to the
                    // console and skipped.
                    default:
                        Console.WriteLine("UNHANDLED: " + token.Type.ToString());
                        break;
                }
            }

            // Reached when the tokens run out; at top level this is the normal end, and an array
            // or dictionary that was never closed also returns what it collected here.
            return items.ToArray();
        }

        /// <summary>
        /// Called after the opening '(' has been consumed. nestedCount tracks inner parentheses so
        /// that only the ')' matching that opener ends the literal; for example, the tokens of
        /// (a(b)c) give the text a(b)c.
        /// </summary>
        private PdxStringLiteral parseStringLiteral(TokenReader reader)
        {
            Token token = null;
            int nestedCount = 0;
            PdxStringLiteral literal = new PdxStringLiteral();

            while ((token = reader.Next()) != null)
            {
                switch (token.Type)
                {
                    case TokenType.BackSlash:
                        {
                            // A backslash followed by '(', ')' or a backslash appends that
                            // character and skips it, so an escaped ')' does not end the literal.
                            // Before any other token the backslash is dropped, and that token is
                            // handled normally on the next pass.
                            Token next = reader.Peek();
                            char escapable = next != null ? escapedChar(next) : '\0';
                            if (escapable != '\0')
                            {
                                literal.Append(escapable);
                                reader.Next();
                            }
                            break;
                        }

                    case TokenType.OpenParentheses:
                        literal.Append("(");
                        nestedCount++;
                        break;

                    case TokenType.ForwardSlash:
                        literal.Append("/");
                        break;

                    case TokenType.CloseParentheses:
                        {
                            if (nestedCount <= 0)
                            {
                                return literal;
                            }

                            literal.Append(")");
                            nestedCount--;
                            break;
                        }

                    default:
                        literal.Append(token.Value);
                        break;
                }
            }

            throw new PdxParserException("Incomplete string literal");
        }

        /// <summary>
        /// Maps a token to the character it stands for after a backslash, using '\0' to mean the
        /// token cannot be escaped.
        /// </summary>
        private char escapedChar(Token token)
        {
            switch (token.Type)
            {
                case TokenType.OpenParentheses:
                    return '(';

                case TokenType.CloseParentheses:
                    return ')';

                case TokenType.BackSlash:
                    return '\\';

                default:
                    return '\0';
            }
        }

        /// <summary>
        /// Called after the '/' has been consumed; the very next token must be a String, so
        /// whitespace between the slash and the name is rejected.
        /// </summary>
        private PdxName parseName(TokenReader reader)
        {
            Token token = reader.Next();
            if (token == null)
            {
                throw new PdxParserException("Name indetifier expected");
            }

            if (token.Type != TokenType.String)
            {
                throw new PdxParserException("Invalid name token");
            }

            return new PdxName(token.Value);
        }

        #endregion

        /// <summary>
        /// Forward-only cursor shared by all parse methods: Next consumes a token, Peek looks
        /// without consuming, and both give null past the end.
        /// </summary>
        private class TokenReader
        {
            private readonly Token[] _tokens;
            private int _pos;

            public TokenReader(Token[] tokens)
            {
                _tokens = tokens;
            }

            public Token Next()
            {
                if (_pos < _tokens.Length)
                {
                    return _tokens[_pos++];
                }

                return null;
            }

            public Token Peek()
            {
                if (_pos < _tokens.Length)
                {
                    return _tokens[_pos];
                }

                return null;
            }
        }
    }
}
