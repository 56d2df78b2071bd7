/*
 * Attribute, usable on any target, holding an argument filter string and a UTF8 flag.
 */
using System;

namespace Obrabex.Sdx.Server.Utilities
{
    public class LogCommandLineCommandAttribute : Attribute
    {
        public string ArgumentFilter { get; set; }
        public bool UTF8 { get; set; } = true;
    }
}
