/*
 * Reads the regex engine's settings from a hint: the EngineOptions base constructor takes the hint
 * and capture flag, and this constructor then interprets the keys left in Unhandled, matching
 * their names case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Obrabex.Sdx.ClientServer.CommonData.Engines.Discovery;
using Obrabex.Sdx.ClientServer.CommonData.Eval;

namespace Obrabex.Sdx.ClientServer.CommonData.Engines
{
    internal class ROptions : EngineOptions
    {
        public readonly CheckContentFlags CheckContent;
        /// <summary>
        /// By default matching ignores case and only named groups capture.
        /// </summary>
        public readonly RegexOptions RegexOptions = RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture;
        public readonly List<string> Groups = new List<string>();
        /// <summary>
        /// No limit on the scanned length unless a maxchars key is given.
        /// </summary>
        public readonly int MaxChars = Int32.MaxValue;

        public ROptions(string hint, bool capture) : base(hint, capture)
        {
            foreach (var option in Unhandled)
            {
                switch (option.Key.ToLowerInvariant())
                {
                    case "check":
                        CheckContent = option.Value.ParseEnum<CheckContentFlags>(CheckContent);
                        break;
                    case "maxchars":
                        MaxChars = option.Value.ParseInt(MaxChars);
                        // A negative limit is raised to 0, so callers that cap a length with it
                        // never get a negative value.
                        if (MaxChars < 0)
                            MaxChars = 0;
                        break;
                    case "regex":
                        RegexOptions = option.Value.ParseEnum(RegexOptions);
                        break;
                    case "capture":
                        // A value such as "a, b;c" adds "a", "b" and "c"; empty pieces are
                        // dropped, and each capture key appends to the list.
                        Groups.AddRange(option.Value.Trim().Split(',', ';').Select(x => x.Trim()).Where(x => x.Length > 0));
                        break;
                }
            }
        }
    }
}
