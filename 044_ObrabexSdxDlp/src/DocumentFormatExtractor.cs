/*
 * Loads a document through DocumentFormatFactory and streams its text into a LimitingWriter, which
 * cancels extraction once a length cap is passed, so an oversized document yields truncated text
 * instead of an error. ExtractText then post-processes the document metadata: it merges split
 * label XML entries and expands them into derived keys. It can also strip SDX classification
 * properties and append keys describing the embedded classification stamp. GetHashingResult runs
 * the same capped extraction through a MinHashingWriter to obtain a content hash, length and
 * minhash, together with the document's serialized stamp. The cap comes from getLength.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Obrabex.Sdx.ClassificationCore;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.DocumentFormat.Hashing;

namespace Obrabex.Sdx.Dlp
{
    public class DocumentFormatExtractor : ITextExtraction
    {
        /// <summary>
        /// Plain holder returned to callers. Text is the possibly truncated extracted text, and
        /// Metadata is the post-processed key/value list.
        /// </summary>
        private class LastExtractionResult : ITextExtractionResult
        {
            public string Text { get; set; }
            public KeyValuePair<string, string>[] Metadata { get; set; }
        }

        private readonly Obrabex.Sdx.DocumentFormat.Hashing.MinHasherConfiguration _config;
        public DocumentFormatExtractor(Obrabex.Sdx.DocumentFormat.Hashing.MinHasherConfiguration config)
        {
            _config = config;
        }

        /// <summary>
        /// Pull text and metadata from a given docuemnt
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="dataProvider">Stream provider for document content</param>
        /// <param name="options"></param>
        /// <param name="cancel">Apply a timeout to thid call</param>
        /// <returns></returns>
        public ITextExtractionResult ExtractText(string filename, Func<Stream> dataProvider, ExtractTextOptions options, System.Threading.CancellationToken cancel)
        {
            // A missing provider returns null rather than throwing. A document the factory cannot
            // load (null doc) also returns null.
            if (dataProvider == null)
            {
                return null;
            }
            options = options ?? new ExtractTextOptions();
            using (var stream = dataProvider())
            {
                var opts = Obrabex.Sdx.DocumentFormat.ConvertLoadOptions.None;
                if (options.ImageMetadata)
                {
                    opts |= Obrabex.Sdx.DocumentFormat.ConvertLoadOptions.ImageMetadata;
                }
                var doc = Obrabex.Sdx.DocumentFormat.DocumentFormatFactory.CreateAndLoad(filename, stream, null, opts, Obrabex.Sdx.DocumentFormat.Capabilities.None);
                if (doc == null)
                {
                    return null;
                }
                using (doc)
                {
                    // cts is fired only by the writer when the cap is exceeded. It is linked with
                    // the caller's token, so either source stops Extract.
                    var cts = new System.Threading.CancellationTokenSource();

                    var w = new LimitingWriter(getLength(options), cts);
                    using (var ctx = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(cancel, cts.Token))
                    {
                        // The catch filter swallows cancellation only when the writer's own source
                        // fired. Reaching the cap therefore yields partial text, while a
                        // cancellation raised only by the caller's token still propagates.
                        try
                        {
                            doc.Extract(w, new Obrabex.Sdx.DocumentFormat.TextExtractionOptions { MinImagePixels = options.ImageMinPixels, Hints = options.Hints, IgnoreClassification = options.SupressClassificationInternals }, ctx.Token);
                        }
                        catch (OperationCanceledException) when (cts.IsCancellationRequested)
                        {
                            //Swallow cancellation and return data anyway
                        }
                    }
                    // The writer is flushed before its builder is read, so buffered output is
                    // included in Text.
                    w.Flush();
                    // The metadata is copied into a List because the following steps replace,
                    // remove and append entries in place.
                    var metadata = doc.GetMetadata().ToList();
                    // Label XML is merged before filtering; its derived keys are not SDX properties
                    // and so are kept.
                    handleBoldonJames(metadata);

                    if (options.SupressClassificationInternals)
                    {
                        // Removes the SDX classification properties (IsSDXProperty) and keeps the others.
                        metadata.RemoveAll(x => Constants.IsSDXProperty(x.Key));
                    }

                    if (options.AddStampMetadata)
                    {
                        // Keys are unique here. Issuer values may be null when the stamp has no
                        // issuer.
                        var members = new Dictionary<string, string>();
                        var classifier = doc.GetClassifier();
                        try
                        {
                            // Any exception while reading or parsing the stamp sets SW-STAMP to
                            // "ERROR", and keys already assigned before the failure stay. A null
                            // parsed stamp adds no keys.
                            var stamp = ClassificationStamp.FromSerializedString(classifier?.GetSerializedStamp(Obrabex.Sdx.DocumentFormat.GetStampOptions.PropertiesOnly));
                            if (stamp != null)
                            {
                                members["SW-STAMP"] = stamp.Id.ToString();
                                members["SW-STAMP-ID"] = stamp.Details.ClassificationId;
                                members["SW-STAMP-NAME"] = stamp.Details.ClassificationName;
                                members["SW-STAMP-SENSITIVITY"] = stamp.Details.Sensitivity.ToString(CultureInfo.InvariantCulture);

                                members["SW-STAMP-ISSUER-USER"] = stamp.Issuer?.User;
                                members["SW-STAMP-ISSUER-POLICY"] = stamp.Issuer?.PolicyId;
                                members["SW-STAMP-ISSUER-AGENT"] = stamp.Issuer?.UserAgent;
                                // The "o" format gives a round-trip ISO 8601 timestamp,
                                // independent of the current culture.
                                members["SW-STAMP-DATE"] = stamp.TimeUtc.ToString("o");
                            }
                        }
                        catch
                        {
                            members["SW-STAMP"] = "ERROR";
                        }
                        metadata.AddRange(members);
                    }

                    // Text is whatever the builder holds at this point, cut to the cap when a
                    // string write overran it.
                    return new LastExtractionResult { Metadata = metadata.ToArray(), Text = w.GetStringBuilder().ToString() };
                }
            }
        }

        //Munge BoldonJames metadata so that we can strongly type it more easily from client side.        
        private static void handleBoldonJames(List<KeyValuePair<string, string>> metadata)
        {
            // The base key is matched case-insensitively. If it is absent, the metadata is left
            // unchanged.
            var k = metadata.FindIndex(x => x.Key.Equals("bjDocumentLabelXml", StringComparison.OrdinalIgnoreCase));
            if (k >= 0)
            {
                var data = metadata[k].Value;
                {
                    for (int i = 0; ; i++)
                    {
                        var j = metadata.FindIndex(x => x.Key.Equals("bjDocumentLabelXml-" + i, StringComparison.OrdinalIgnoreCase));
                        if (j < 0)
                        {
                            break;
                        }
                        data += metadata[j].Value;
                    }
                }
                // The merged value replaces the base entry and keeps its original key casing.
                metadata[k] = new KeyValuePair<string, string>(metadata[k].Key, data);
                metadata.RemoveAll(x => x.Key.StartsWith("bjDocumentLabelXml-", StringComparison.OrdinalIgnoreCase));
                try
                {
                    // Derived keys are added only for a root whose local name is sisl, whatever
                    // its namespace: the version, the policy, and one key per element child that
                    // has a uid, with the value defaulting to empty. Malformed XML is ignored, but
                    // the merge above has already taken effect.
                    var xe = XDocument.Parse(data);
                    if (xe.Root?.Name.LocalName == "sisl")
                    {
                        var ver = (string)xe.Root.Attribute("sislVersion");
                        if (ver != null)
                        {
                            metadata.Add(new KeyValuePair<string, string>("bjDocumentLabelXml.sisl.version", ver));
                        }
                        var pol = (string)xe.Root.Attribute("policy");
                        if (pol != null)
                        {
                            metadata.Add(new KeyValuePair<string, string>("bjDocumentLabelXml.sisl.policy", pol));
                        }

                        foreach (var label in xe.Root.Elements())
                        {
                            if (label.Name.LocalName == "element")
                            {
                                var uid = (string)label.Attribute("uid");
                                if (uid != null)
                                {
                                    var value = (string)label.Attribute("value");
                                    metadata.Add(new KeyValuePair<string, string>("bjDocumentLabelXml.sisl.element." + uid, value ?? String.Empty));
                                }
                            }
                        }
                    }
                }
                catch
                {
                    //can't parse, ignore
                }
            }
        }

        public bool IsSupported(string filename)
        {
            return Obrabex.Sdx.DocumentFormat.DocumentFormatFactory.IsSupported(filename);
        }

        private long getLength(ExtractTextOptions options)
        {
            // The default of 100 * 1024 * 1024 = 104,857,600 characters applies when
            // _config?.MaxLength is null. The arithmetic is done in long.
            var length = _config?.MaxLength ?? ((long)100 * 1024 * 1024);
            // Only a positive MaxLength in the options overrides the value. Zero or a negative
            // value keeps the configured or default cap.
            if (options != null && options.MaxLength > 0)
            {
                length = options.MaxLength;
            }
            return length;
        }

        //Copy first N bytes into a stringbuilder, then cancel the extraction process
        private class LimitingWriter : StringWriter
        {
            /// <summary>
            /// _maxLength is counted in characters of the StringBuilder. _cancelIfTooLong is the
            /// source linked into the extraction token.
            /// </summary>
            private readonly long _maxLength;
            private readonly System.Threading.CancellationTokenSource _cancelIfTooLong;

            public LimitingWriter(long maxLength, System.Threading.CancellationTokenSource cancelIfTooLong)
            {
                _maxLength = maxLength;
                _cancelIfTooLong = cancelIfTooLong;
            }
            /// <summary>
            /// The length is checked before the character is appended, and the character is
            /// appended anyway. The builder can therefore grow past _maxLength until the extractor
            /// observes the cancellation.
            /// </summary>
            public override void Write(char value)
            {
                if (GetStringBuilder().Length > _maxLength)
                {
                    _cancelIfTooLong.Cancel();
                }

                base.Write(value);
            }

            /// <summary>
            /// The check comes after the append and nothing is trimmed, so text from this overload
            /// can exceed the cap.
            /// </summary>
            public override void Write(char[] buffer, int index, int count)
            {
                base.Write(buffer, index, count);
                if (GetStringBuilder().Length > _maxLength)
                {
                    _cancelIfTooLong.Cancel();
                }
            }
            /// <summary>
            /// Example with a cap of 10: at length 8, writing "abcd" appends to 12, sees 8 + 4 &gt;
            /// 10, trims back to 10 and cancels. At length 10 or more, the string is dropped and
            /// cancellation is requested again.
            /// </summary>
            public override void Write(string value)
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                var len = GetStringBuilder().Length;
                if (len >= _maxLength)
                {
                    _cancelIfTooLong.Cancel();
                    return;
                }

                base.Write(value);
                if (len + value.Length > _maxLength)
                {
                    GetStringBuilder().Length = (int)_maxLength;
                    _cancelIfTooLong.Cancel();
                }
            }
        }
        /// <summary>
        /// Calculate a minhash (and content length and stamp) value for a give document.  The provided Stream will be disposed after conversion
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="dataProvider"></param>
        /// <param name="cancel">Apply a timeout to thid call</param>
        /// <returns></returns>
        public MinHashingResultWithStamp GetHashingResult(string filename, Func<System.IO.Stream> dataProvider, System.Threading.CancellationToken cancel)
        {
            if (dataProvider == null)
            {
                return null;
            }
            using (var stream = dataProvider())
            {
                var doc = Obrabex.Sdx.DocumentFormat.DocumentFormatFactory.CreateAndLoad(filename, stream, null, Obrabex.Sdx.DocumentFormat.ConvertLoadOptions.None, Obrabex.Sdx.DocumentFormat.Capabilities.None);
                if (doc == null)
                {
                    return null;
                }
                using (doc)
                {
                    var localCancel = new System.Threading.CancellationTokenSource();

                    // Passing null options means only the configured cap or the default applies
                    // here.
                    var limitingWriter = new LimitingWriter(getLength(null), localCancel);
                    using (var ctx = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(cancel, localCancel.Token))
                    {
                        // Without a configuration no hashing writer is created. Text then goes
                        // only to the limiting writer, hash stays null, and the method returns
                        // null.
                        var hashingWriter = _config == null ? null : new MinHashingWriter(_config, limitingWriter, true);
                        try
                        {
                            // Classification internals are always ignored here, so hashing runs on
                            // document content only.
                            doc.Extract(hashingWriter ?? ((System.IO.TextWriter)limitingWriter), new Obrabex.Sdx.DocumentFormat.TextExtractionOptions { IgnoreClassification = true }, ctx.Token);
                        }
                        catch (OperationCanceledException) when (localCancel.IsCancellationRequested)
                        {
                            //Swallow cancellation and return data anyway
                        }
                        limitingWriter.Flush();

                        var hash = hashingWriter?.GetHashingResult();
                        if (hash == null)
                        {
                            return null;
                        }

                        // The full stamp (GetStampOptions.None) is serialized here, unlike the
                        // properties-only read in ExtractText. A missing classifier or stamp gives
                        // an empty string.
                        return new MinHashingResultWithStamp { ContentHash = hash.ContentHash, ContentLength = hash.ContentLength, MinHash = hash.MinHash, MinHashVersion = hash.MinHashVersion, Stamp = doc.GetClassifier()?.GetSerializedStamp(Obrabex.Sdx.DocumentFormat.GetStampOptions.None) ?? string.Empty };
                    }
                }
            }
        }

    }
}
