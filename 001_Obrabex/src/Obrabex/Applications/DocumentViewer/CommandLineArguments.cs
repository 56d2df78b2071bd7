/*
 * Holds values read from command-line switches: the override maps each recognised switch name to
 * one property, and Parse adds a check after the base parser has run. Every switch takes exactly
 * one argument, and any other count or an unrecognised switch name throws ArgumentException. When
 * no document is given, both a container file and a node id must be present, otherwise Parse
 * throws.
 */
using System;
using System.Xml.Serialization;
using Obrabex.Applications.DocumentViewer.Internal;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.Common;

namespace Obrabex.Applications.DocumentViewer
{
    public class CommandLineArguments: CommandLineParser
    {
        public string Filename { get; private set; }
        public string Document { get; private set; }
        public uint? NodeId { get; private set; }

        public string UserPrincipleName { get; private set; }

        public Secret Key { get; private set; }

        public string[] Modes { get; private set; }

        /// <summary>
        /// Each branch stores its single argument and returns true; reaching the final throw means
        /// the name matched no branch.
        /// </summary>
        protected override bool OnProcessCmd(string cmd, string[] arguments)
        {
            if (cmd == "file")
            {
                if (arguments.Length != 1)
                    throw new System.ArgumentException("Invalid command line argument");
                Filename = arguments[0];
                return true;
            } 
            if (cmd == "doc")
            {
                if (arguments.Length != 1)
                    throw new System.ArgumentException("Invalid command line argument");
                Document = arguments[0];
                return true;
            }
            else if (cmd == "nodeid")
            {
                if (arguments.Length != 1)
                    throw new System.ArgumentException("Invalid command line argument");

                // uint.Parse rejects text such as "-1" or "abc" and values above 4294967295;
                // either failure is rethrown as ArgumentException with the original as inner
                // exception.
                try
                {
                    NodeId = uint.Parse(arguments[0]);
                    return true;
                }
                catch (Exception ex)
                {
                    throw new System.ArgumentException("Invalid command line argument", ex);
                }
            }
            else if (cmd == "kek")
            {
                if (arguments.Length != 1)
                    throw new System.ArgumentException("Invalid command line argument no DEK");
                try
                {
                    // Any exception from Secret.FromXmlString is wrapped in an ArgumentException,
                    // so callers see one exception type for bad input.
                    Key = Secret.FromXmlString(arguments[0]);
                }
                catch (Exception ex)
                {
                    throw new System.ArgumentException("Invalid key", ex);
                }
                return true;
            }
            else if (cmd == "upn")
            {
                if (arguments.Length != 1)
                    throw new System.ArgumentException("Invalid command line argument no UPN set");

                try
                {
                    UserPrincipleName = arguments[0];
                }
                catch (Exception ex)
                {
                    throw new System.ArgumentException("Invalid key", ex);
                }
                return true;
            }
            else if (cmd == "modes")
            {
                if (arguments.Length != 1)
                    throw new System.ArgumentException("Invalid command line argument modes not set");

                // Surrounding quotes are trimmed before splitting on commas, and empty entries are
                // dropped, so a quoted value of view,,print yields the two modes view and print.
                Modes = arguments[0].Trim('"').Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                return true;
            }

            throw new System.ArgumentException("Unknown command line argment");
        }

        /// <summary>
        /// Validation runs only when no doc switch was given, so a document name alone is enough,
        /// while file and nodeid are both required otherwise.
        /// </summary>
        public override void  Parse(string[] args)
        {
            base.Parse(args);
            if (String.IsNullOrEmpty(Document))
                validate();
        }

        private void validate()
        {
            if (String.IsNullOrEmpty(Filename))
                throw new ArgumentException("Container path not set");
            if (!NodeId.HasValue)
                throw new ArgumentException("NodeID not set");
        }

    }
}
