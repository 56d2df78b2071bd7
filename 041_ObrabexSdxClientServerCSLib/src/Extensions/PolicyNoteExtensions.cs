/*
 * Handles policy notes that may ask the user a question. Note ids can carry a suffix after the
 * first '?', and answers are checked against the note's validation pattern. An accepted note
 * becomes an accept string whose answer part is a salted SHA-256 of the answer after
 * NormalizeAnswer applies the note's normalization flags.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.ClientServer.CSLib.Extensions
{
    public static class PolicyNoteExtensions
    {
        public static string RemoveCookieFromId(string policyId)
        {
            if (policyId == null)
            {
                return null;
            }

            // Cuts at the first '?', so "id?abc" gives "id"; an id with no '?' is returned as is.
            int i = policyId.IndexOf('?');
            if (i != -1)
            {
                return policyId.Substring(0, i);
            }

            return policyId;
        }

        public static bool IsAnswerAcceptable(this PolicyNote @this, string userInput)
        {
            try
            {
                if (@this == null || @this.Question == null)
                {
                    return true;
                }
                
                // A note with no question, no pattern, or a pattern whose match throws
                // ArgumentException accepts any input.
                return @this.ValidationPattern == null || Regex.IsMatch(userInput, @this.ValidationPattern);
            }
            catch (ArgumentException)
            {
                return true;
            }
        }
        
        public static string GetAcceptString(this PolicyNote @this, string userInput)
        {
            if (@this == null)
            {
                return null;
            }

            if (@this.Question == null)
            {
                return @this.Id;
            }

            string normalizedAnswer = normalize(@this, userInput);

            // The result is Id + ":" + base64 of 12 random bytes + "|" + base64 of SHA-256 over
            // the UTF-8 Id, those bytes and the normalized answer. The 12 bytes give 16 base64
            // characters and the 32-byte digest gives 44.
            using (var h = CryptoFactory.CreateSHA256())
            {
                byte[] noise = new byte[12];
                CryptoFactory.Random.GetBytes(noise);
                var id = Encoding.UTF8.GetBytes(@this.Id);

                h.TransformBlock(id, 0, id.Length, id, 0);
                h.TransformBlock(noise, 0, noise.Length, noise, 0);
                var i = Encoding.UTF8.GetBytes(normalizedAnswer);
                h.TransformFinalBlock(i, 0, i.Length);
                return @this.Id + ":" + Convert.ToBase64String(noise) + "|" + Convert.ToBase64String(h.Hash);
            }
        }

        public static bool IsQuestionId(string policyId)
        {
            return policyId != null && policyId.IndexOf('?') != -1;
        }

        public static string GetIdWithoutCookie(this PolicyNote @this)
        {
            return RemoveCookieFromId(@this?.Id);
        }

        private static string normalize(this PolicyNote @this, string userInput)
        {
            return NormalizeAnswer(userInput ?? string.Empty, @this.Normalizations);
        }

        public static string NormalizeAnswer(this string input, AnswerNormalizations normalization)
        {
            if (input == null)
            {
                return input;
            }

            // The steps run in order: uppercase, then drop every non-word character, then
            // whitespace. For example, "Blue sky!" with IgnoreCase and IgnoreNonAlpha becomes
            // "BLUESKY".
            if ((normalization & AnswerNormalizations.IgnoreCase) == AnswerNormalizations.IgnoreCase)
            {
                input = input.ToUpperInvariant();
            }

            if ((normalization & AnswerNormalizations.IgnoreNonAlpha) == AnswerNormalizations.IgnoreNonAlpha)
            {
                input = Regex.Replace(input, @"[^\w]", "", RegexOptions.CultureInvariant);
            }

            if ((normalization & AnswerNormalizations.IgnoreWhitespace) == AnswerNormalizations.IgnoreWhitespace)
            {
                input = Regex.Replace(input, @"\s", "", RegexOptions.CultureInvariant);
            }

            return input;
        }
    }
}
