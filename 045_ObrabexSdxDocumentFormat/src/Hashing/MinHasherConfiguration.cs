/*
 * Holds the MinHasher settings and converts them to and from a "S=..;K=..;L=..;M=.." string. That
 * string also serves as the MinHash version.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Obrabex.Sdx.DocumentFormat.Hashing
{
    public class MinHasherConfiguration
    {
        /// <summary>
        /// Default is 30 &lt;&lt; 20 = 31457280.
        /// </summary>
        public const long DEFAULT_MAX_LENGTH = 30 << 20;

        public int MinHashLength { get; set; } = 270;
        public Guid SipHashKey { get; set; } = Guid.Empty;
        public int Shingles { get; set; } = 5;
        public long MaxLength { get; set; } = DEFAULT_MAX_LENGTH;

        public MinHasherConfiguration()
        {
        }

        /// <summary>
        /// On null or unparsable text the defaults stay. Otherwise only shingles, key and MinHash
        /// length are taken from the parsed result.
        /// </summary>
        public MinHasherConfiguration(string hashingConfiguration = null)
        {
            MinHasherConfiguration r;
            if (TryParse(hashingConfiguration, out r))
            {
                MinHashLength = r.MinHashLength;
                SipHashKey = r.SipHashKey;
                Shingles = r.Shingles;
            }
        }

        public override string ToString()
        {
            // "n" prints the Guid as 32 hex digits without hyphens, and numbers use the invariant
            // culture.
            return string.Format(
                "S={0};K={1:n};L={2};M={3}",
                Shingles.ToString("g", CultureInfo.InvariantCulture), SipHashKey, MinHashLength.ToString("g", CultureInfo.InvariantCulture), MaxLength.ToString("g", CultureInfo.InvariantCulture)
            );
        }

        /// <summary>
        /// Returns false for null. Parts without '=' and unknown keys are skipped, and a later
        /// duplicate key overwrites an earlier one. An invalid S (allowed 1–29), K (a Guid) or L
        /// (allowed 0–8191) fails the whole parse. An invalid or non-positive M is ignored. An
        /// empty string parses to the defaults.
        /// </summary>
        public static bool TryParse(string conf, out MinHasherConfiguration ret)
        {
            ret = null;
            if (conf == null) { return false; }
            var config = new MinHasherConfiguration();
            foreach (var x in from f in conf.Split(';').Select(p => new { oriKv = p, kv = p.Split(new[] { '=' }, 2) })
                              where f.kv.Length == 2
                              select new { Key = f.kv[0], Value = f.kv[1] })
            {
                int val;
                switch (x.Key)
                {
                    case "S": if (int.TryParse(x.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out val) && val > 0 && val < 30) { config.Shingles = val; } else { return false; } break;
                    case "K": Guid key; if (Guid.TryParse(x.Value, out key)) { config.SipHashKey = key; } else { return false; } break;
                    case "M": if (int.TryParse(x.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out val) && val > 0) { config.MaxLength = val; } break;
                    case "L": if (int.TryParse(x.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out val) && val >= 0 && val < 8192) { config.MinHashLength = val; } else { return false; } break;
                }
            }
            ret = config;
            return true;
        }
    }
}
