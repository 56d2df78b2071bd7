/*
 * Runs the score calculator over each file node to collect keywords and hashed capture values. It
 * then swaps those hashes back to their original text in an opinion response. TryCompute is the
 * only way to build an instance and fills all three collections. ExpandHashReferences relies on
 * HashesToOriginals, which is shared across all nodes, to resolve '#' followed by eight hex
 * digits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;
using Capture = Obrabex.Sdx.Rbp.Client.Models.Capture;

namespace Obrabex.Sdx.ClientServer.CSLib.Rbp
{
  public class CapturesAndKeywords
  {
    public ICollection<string> Keywords { get; private set; }

    public ICollection<Capture> Captures { get; private set; }

    public Dictionary<string, string> HashesToOriginals { get; private set; }

    /// <summary>
    /// Private, so instances come only from TryCompute, which sets every property.
    /// </summary>
    private CapturesAndKeywords()
    {
    }

    public static CapturesAndKeywords TryCompute(DEMPolicy demPolicy, DEMSelectionParameters sp, CancellationToken cancel)
    {
      // By operator precedence this returns null in two cases: the policy has neither content
      // hashes nor public keywords, or sp, its calculator or its file list is null.
      if (!demPolicy.HasContentHashes() && !demPolicy.HasPublicKeywords() || sp?.ScoreCalculator == null || sp?.FileList == null)
      {
        return null;
      }

      var hashesToOriginals = new Dictionary<string, string>();

      var keywords = new HashSet<string>();
      var captures = new Dictionary<string, HashSet<string>>();
      var totalTimeout = demPolicy.GetScoreTotalTimeout();
      var sw = Stopwatch.StartNew();
      foreach (var node in sp.FileList.GetNodes(true))
      {
        cancel.ThrowIfCancellationRequested();

        // The total timeout is checked before each node. Once it is exceeded the loop stops and
        // the partial results are still returned, whereas cancellation throws instead.
        if (sw.Elapsed > totalTimeout)
        {
          break;
        }

        var options = ScoreCalculationOptions.HashRecommendations;
        if ((sp.EnvironmentFlags & SDXEnvironmentFlag.AttachmentsAfterEncrypt) != 0)
        {
          options |= ScoreCalculationOptions.AttachmentsAfterEncrypt;
        }

        var sr = sp.ScoreCalculator.GetScore(node, options, cancel);
        if (sr.Keywords != null)
        {
          keywords.UnionWith(sr.Keywords);
        }

        foreach (var cv in sr.Captures)
        {
          if (cv.Key.StartsWith("#"))
          {
            // Only categories whose key begins with '#' are kept, grouped per file and category:
            // node "a.docx" and key "#ssn" give "a.docx|#ssn". The set drops repeated hashes.
            var key = node.Name + "|" + cv.Key;
            HashSet<string> matches;
            if (!captures.TryGetValue(key, out matches))
            {
              captures[key] = matches = new HashSet<string>();
            }

            foreach (var match in cv.Value)
            {
              if (match != null)
              {
                var matchHash = RbpHelper.MatchToHash(cv.Key, match);
                matches.Add(matchHash);
                // Null matches are skipped. If two matches yield the same hash, the later original
                // overwrites the earlier one.
                hashesToOriginals[matchHash] = match;
              }
            }
          }
        }
      }

      // Each key is split at its first '|' with a limit of two, so "a.docx|#ssn" yields Location
      // "a.docx" and Category "#ssn".
      return new CapturesAndKeywords
      {
        HashesToOriginals = hashesToOriginals,
        Keywords = keywords,
        Captures =
          captures.Select(c => new
            {
              c,
              Split = c.Key.Split(new[] { '|' }, 2)
            })
            .Select(c => new Capture
            {
              Category = c.Split[1],
              Location = c.Split[0],
              Matches = c.c.Value.ToArray()
            }).ToArray()
      };
    }

    /// <summary>
    /// Replaces each '#' plus eight hex digits with its original when the token is in
    /// HashesToOriginals and leaves unknown tokens as they are. Null, empty or '#'-free text comes
    /// back unchanged.
    /// </summary>
    private string expand(string text)
    {
      if (string.IsNullOrEmpty(text) || !text.Contains("#") || HashesToOriginals == null)
      {
        return text;
      }

      // When the text carries a Markdown mark, originals are Markdown-escaped before insertion.
      var markdown = MarkdownHelper.HasMarkdownMark(text);

      return Regex.Replace(text, "#[0-9a-fA-F]{8}", p =>
      {
        string original;
        if (!p.Success || !HashesToOriginals.TryGetValue(p.Value, out original))
        {
          return p.Value;
        }

        return markdown ? MarkdownHelper.MarkdownEscape(original, false) : original;
      }, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }

    /// <summary>
    /// Rewrites the response in place, expanding header, protection-info and tag texts. Null
    /// sections are skipped, and a null response does nothing.
    /// </summary>
    public void ExpandHashReferences(GetOpinionResponse response)
    {
      if (response == null)
      {
        return;
      }

      if (response.HeaderText != null)
      {
        response.HeaderText.Text = expand(response.HeaderText.Text);
        response.HeaderText.ToolTip = expand(response.HeaderText.ToolTip);
      }

      if (response.ProtectionInformation != null)
      {
        foreach (var pi in response.ProtectionInformation)
        {
          pi.ToolTip = expand(pi.ToolTip);
          pi.ActionText = expand(pi.ActionText);
        }
      }

      if (response.Tags != null)
      {
        foreach (var tag in response.Tags)
        {
          if (tag.Values != null)
          {
            tag.Values = tag.Values.Select(expand).ToArray();
          }

          if (tag.Matches != null)
          {
            tag.Matches = tag.Matches.Select(expand).ToArray();
          }
        }
      }
    }
  }
}
