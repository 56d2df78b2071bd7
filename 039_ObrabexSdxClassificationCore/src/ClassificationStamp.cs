using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Linq;
using Obrabex.Sdx.ClassificationCore;

namespace Obrabex.Sdx.ClassificationCore
{
    /// <summary>
    /// Represents a stamp of information created at the time of classification of a document.
    /// </summary>
    [System.Serializable]
    public class ClassificationStamp : IClassificationStamp
    {
        /// <summary>
        /// Current version of stamp format supported by this code file.
        /// </summary>
        public const int CurrentVersion = 1;

        /// <summary>
        /// Version of this stamp format. Use <seealso cref="CurrentVersion"/> when
        /// generating new ones.
        /// </summary>
        public int Version { get; set; } = CurrentVersion;

        #region [ Trusted Fields ]
        /// <summary>
        /// Reference to previous <see cref="ClassificationStamp"/>, if one existed.
        /// </summary>
        public Guid? PreviousId { get; set; }

        /// <summary>
        /// Setup id of the SDK instance that created this stamp.
        /// </summary>
        public Guid SetupId { get; set; }

        /// <summary>
        /// Date time of classification
        /// </summary>
        public DateTime TimeUtc { get; set; }

        /// <summary>
        /// Details of classification issuer
        /// </summary>
        public ClassificationStampIssuer Issuer { get; set; }

        /// <summary>
        /// Details of classification classified
        /// </summary>
        public ClassificationDetails Details { get; set; }

        /// <summary>
        /// Details of classification content
        /// </summary>
        public ContentReference Content { get; set; }
        #endregion

        //Type-Length-Value binary encoding to provide a relatively efficient mechanism to embed
        //stamp data and provide extensibility for future requirements


        /// <summary>
        /// Extensible tag types
        /// </summary>
        private enum Field : byte
        {
            /// <summary>
            /// Guid <see cref="PreviousId"/>
            /// </summary>
            gPreviousId = 10,

            /// <summary>
            /// Guid <see cref="SetupId"/>
            /// </summary>
            gSetupId = 11,

            /// <summary>
            /// DateTime UTC as FileTime format <see cref="TimeUtc"/>
            /// </summary>
            dTimeUtc = 12,

            /// <summary>
            /// Byte Array <see cref="ContentReference.ContentHash"/>
            /// </summary>
            bContentHash = 20,

            /// <summary>
            /// Long <see cref="ContentReference.ContentLength"/>
            /// </summary>
            lContentLength = 21,

            /// <summary>
            /// Byte Array <see cref="ContentReference.MinHash"/>
            /// </summary>
            bMinHash = 22,

            /// <summary>
            /// String <see cref="ContentReference.MinHashVersion"/>
            /// </summary>
            sMinHashVersion = 23,

            /// <summary>
            /// String <see cref="ClassificationStampIssuer.User"/>
            /// </summary>
            sIssuerUser = 40,

            /// <summary>
            /// Guid <see cref="ClassificationStampIssuer.OrgId"/>
            /// </summary>
            gIssuerOrgId = 41,

            /// <summary>
            /// String <see cref="ClassificationStampIssuer.PolicyId"/>
            /// </summary>
            sIssuerPolicyId = 42,

            /// <summary>
            /// String <see cref="ClassificationStampIssuer.UserAgent"/>
            /// </summary>
            sIssuerUserAgent = 43,
            
            /// <summary>
            /// String <see cref="ClassificationStamp.Details.ClassificationId"/>
            /// </summary>
            sDetailsClassificationId = 60,
            
            /// <summary>
            /// String <see cref="ClassificationStamp.Details.ClassificationName"/>
            /// </summary>
            sDetailsClassificationName = 61,
            
            /// <summary>
            /// Int <see cref="ClassificationStamp.Details.Sensitivity"/>
            /// </summary>
            iDetailsSensitivity = 62,
            
            /// <summary>
            /// String <see cref="ClassificationStamp.Details.Tags"/>
            /// </summary>
            sDetailsTag = 63,

            /// <summary>
            /// Begin section
            /// </summary>
            zBegin = 100,
            
            /// <summary>
            /// End section
            /// </summary>
            zEnd = 254,
        }

        /// <summary>
        /// Compute the binary representation (in byte[] format) of this stamp.
        /// </summary>
        /// <returns>a byte array containing the stamp</returns>
        public byte[] ToBinary()
        {
            // The id computed during encoding is discarded here, but bytes 0 to 15 of the result
            // still hold it.
            Guid guid;
            return toBinary(out guid);
        }

        /// <summary>
        /// Serializes the stamp into a string format that can be easily stored in cusutom docProps.
        /// This string can be deserialized later via <see cref="FromSerializedString"/>
        /// </summary>
        /// <returns>string representation of the binary encoding of the stamp</returns>
        public string ToSerializedString()
        {
            // The layout is the head marker, then the Base64 of the binary stamp, then the tail
            // marker. Base64 never contains '!', so the tail cannot match early inside the
            // payload.
            return SERIALIZED_HEAD + Convert.ToBase64String(ToBinary()) + SERIALIZED_TAIL;
        }

        /// <summary>
        /// String tags used by <see cref="ToSerializedString"/> and <see cref="FromSerializedString"/>
        /// </summary>
        private const string SERIALIZED_HEAD = "{!{CSTAMP}";

        /// <summary>
        /// String tags used by <see cref="ToSerializedString"/> and <see cref="FromSerializedString"/>
        /// </summary>
        private const string SERIALIZED_TAIL = "{CSTAMP}!}";

        /// <summary>
        /// Checks if the Serialized string representation of the stamp is present in the input string
        /// </summary>
        /// <param name="stamp">the string to check</param>
        /// <returns>true if serialized stamp is found, false otherwise</returns>
        public static bool ContainsSerializedString(string stamp)
        {
            if (string.IsNullOrEmpty(stamp)) return false;
            int startIndex = stamp.IndexOf(SERIALIZED_HEAD, System.StringComparison.Ordinal);
            int endIndex = stamp.IndexOf(SERIALIZED_TAIL, System.StringComparison.Ordinal);
            // True when both markers occur and the first tail starts at or after the end of the
            // first head. For example, a head at 0 (10 chars) and a tail at 10 is accepted with an
            // empty payload. The payload itself is not checked.
            return startIndex != -1 && endIndex != -1 && endIndex - startIndex - SERIALIZED_HEAD.Length >= 0;
        }

        /// <summary>
        /// Deserializes the stamp from a string format that was created via <see cref="ToSerializedString"/>
        /// The input string may have other text before or after our serialized format and can still be deserialized
        /// successfully provided the serialized form is present
        /// </summary>
        /// <param name="stamp">input string from which to deserialize, if null then returns null</param>
        /// <param name="verifyIntegrity">if true then stamp integrity check will be performed, strongly recommended</param>
        /// <returns>deserialized <see cref="ClassificationStamp"/> or null if input is null</returns>
        public static ClassificationStamp FromSerializedString(string stamp, bool verifyIntegrity = true)
        {
            // An empty string also returns null, not only a null one.
            if (string.IsNullOrEmpty(stamp))
                return null;

            int startIndex = stamp.IndexOf(SERIALIZED_HEAD, System.StringComparison.Ordinal);
            int endIndex = stamp.IndexOf(SERIALIZED_TAIL, System.StringComparison.Ordinal);

            // Text before the head or after the tail is ignored, and only the first occurrence of
            // each marker is used.
            if (startIndex == -1 || endIndex == -1 || endIndex - startIndex - SERIALIZED_HEAD.Length < 0)
                throw new InvalidDataException("Invalid stamp format");

            // Invalid Base64 between the markers throws FormatException from Convert rather than
            // InvalidDataException.
            return FromBinary(
                Convert.FromBase64String(stamp.Substring(startIndex + SERIALIZED_HEAD.Length, endIndex - startIndex - SERIALIZED_HEAD.Length)),
                verifyIntegrity);
        }

        /// <summary>
        /// Deserializes the stamp from a binary format that was created via <see cref="ToBinary"/>
        /// </summary>
        /// <param name="data">input byte array from which to deserialize, if null then returns null</param>
        /// <param name="verifyIntegrity">if true then stamp integrity check will be performed, strongly recommended</param>
        /// <returns>deserialized <see cref="ClassificationStamp"/> or null if input is null</returns>
        public static ClassificationStamp FromBinary(byte[] data, bool verifyIntegrity = true)
        {
            if (data == null)
                return null;

            return FromBinary(data, 0, data.Length, verifyIntegrity);
        }

        /// <summary>
        /// Deserializes the stamp from a binary format that was created via <see cref="ToBinary"/>
        /// </summary>
        /// <param name="data">input byte array from which to deserialize</param>
        /// <param name="offset">offset within array to start reading from</param>
        /// <param name="length">count of bytes to read</param>
        /// <param name="verifyIntegrity">if true then stamp integrity check will be performed, strongly recommended</param>
        /// <returns>deserialized <see cref="ClassificationStamp"/> or null if input is null</returns>
        public static ClassificationStamp FromBinary(byte[] data, int offset, int length, bool verifyIntegrity = true)
        {
            return fromBinary(data, offset, length, verifyIntegrity);
        }

        #region [ IClassificationStamp ]

        /// <summary>
        /// Gets document stamp id, this is a hash value of (<see cref="SetupId"/> and document stamp)
        /// so it's effectively a tamper protection value in addition to a unique identified
        /// for the stamp.
        /// </summary>
        public Guid Id
        {
            // Re-encodes the whole stamp on every read and throws InvalidOperationException when
            // Details is null. ToString checks Details first for that reason.
            get
            {
                Guid guid;
                toBinary(out guid);
                return guid;
            }
        }

        /// <summary>
        /// Get the readonly wrapper for this stamp.
        /// </summary>
        /// <returns>readonly stamp</returns>
        public IClassificationStamp ToReadonly()
        {
            // Wraps this instance, not a copy, and the wrapper produces the serialized string on
            // first request.
            return new DeserializedStamp(this, null);
        }

        /// <summary>
        /// Readonly <see cref="Issuer"/>
        /// </summary>
        IClassificationStampIssuer IClassificationStamp.Issuer
        {
            get { return Issuer; }
        }

        /// <summary>
        /// Readonly <see cref="Content"/>
        /// </summary>
        IContentReference IClassificationStamp.Content
        {
            get { return Content; }
        }

        /// <summary>
        /// Readonly <see cref="Details"/>
        /// </summary>
        IClassificationDetails IClassificationStamp.Details
        {
            get { return Details; }
        } 
        #endregion

        /// <summary>
        /// Convert to user-friendly string.
        /// </summary>
        /// <returns>description</returns>
        public override string ToString()
        {
            return Details != null ? $"Stamp({Id})" : "Stamp(Invalid)";
        }

        #region [ private section ]

        /// <summary>
        /// Convert this stamp to a TLV byte array.
        /// </summary>
        /// <param name="id">returns the id of the stamp.</param>
        /// <returns>byte array of encoded stamp</returns>
        private byte[] toBinary(out Guid id)
        {
            // The decoder rejects a stamp with no details fields, so one is never encoded without
            // them.
            if (Details == null)
                throw new InvalidOperationException("Details must be specified");

            var ms = new MemoryStream();
            // The first 16 bytes stay zero as room for the id, which can only be computed after
            // everything else is written.
            ms.Position = 16;
            // The section opens with byte 100 + CurrentVersion (101) and closes with 254. A field
            // is written only when it differs from its default (null, Guid.Empty,
            // DateTime.MinValue, Sensitivity 0), and decoding leaves those defaults, so a round
            // trip restores them. Tags are sorted and null or empty ones are dropped, so the same
            // tag set always yields the same bytes and id.
            var bw = new BinaryWriter(ms);

            //helper functions
            //setupId is always as a GUID
            void writeGuid(Field key, in Guid value)
            {
                // Each value is one tag byte followed by its data: 16 bytes for a Guid, 8 for a
                // file time or long, 4 for an int.
                bw.Write((byte)key);
                bw.Write(value.ToByteArray());
            }
            // Stored as a UTC file time Int64. TimeUtc must lie in the range ToFileTimeUtc
            // accepts, or this throws, and decoding returns a DateTime of kind Utc.
            void writeDate(Field key, in DateTime value)
            {
                bw.Write((byte)key);
                bw.Write(value.ToFileTimeUtc());
            }
            void writeInt(Field key, int value)
            {
                bw.Write((byte)key);
                bw.Write(value);
            }
            void writeLong(Field key, long value)
            {
                bw.Write((byte)key);
                bw.Write(value);
            }
            // Byte arrays carry a 2-byte unsigned length prefix ahead of the bytes.
            void writeBytes(Field key, byte[] value)
            {
                bw.Write((byte)key);
                bw.Write((ushort)value.Length);
                bw.Write(value);
            }
            void writeString(Field key, string value)
            {
                // BinaryWriter writes a 7-bit-encoded length prefix and UTF-8 bytes, matching
                // BinaryReader.ReadString in the decoder.
                bw.Write((byte)key);
                bw.Write(value);
            }

            //Every value written is tagged with a 1 byte code representing it's type and it's intent
            //This allows for a dynamic data structure that can be easily extended in the future.

            //BEGIN section
            bw.Write((byte)((byte)Field.zBegin + CurrentVersion));    //101

            //GUID (Previous Id)
            if (PreviousId.HasValue)
                writeGuid(Field.gPreviousId, PreviousId.Value);

            //GUID (SDXApp installation ID / AES Key Id) // SetupId used to key/seed the HMAC
            if (SetupId != Guid.Empty) 
                writeGuid(Field.gSetupId, SetupId);

            //DATETIME in UTC (V4.0.0.14)
            if (TimeUtc != DateTime.MinValue)
                writeDate(Field.dTimeUtc, TimeUtc);

            //ContentReference
            if (Content != null)
            {
                //Binary (V4.0.0.21)
                if (Content.ContentHash != null)
                    writeBytes(Field.bContentHash, Content.ContentHash);

                //Int64 (V4.0.0.21)
                if (Content.ContentLength.HasValue)
                    writeLong(Field.lContentLength, Content.ContentLength.Value);

                //Binary (V4.0.0.21)
                if (Content.MinHash != null)
                    writeBytes(Field.bMinHash, Content.MinHash);
				
				//String (V4.0.0.21) MinHashVersion
                if (Content.MinHashVersion != null)
				   writeString(Field.sMinHashVersion, Content.MinHashVersion);
            }

            //ClassificationStampIssuer
            if (Issuer != null)
            {
                //String Tag (V4.0.0.14) & (V4.0.0.18)
                if (Issuer.User != null)
                    writeString(Field.sIssuerUser, Issuer.User);

                //GUID (V4.0.0.18)
                if (Issuer.OrgId.HasValue)
                    writeGuid(Field.gIssuerOrgId, Issuer.OrgId.Value);

                //String (V4.0.0.20)
                if (Issuer.PolicyId != null)
                    writeString(Field.sIssuerPolicyId, Issuer.PolicyId);

                //String (V4.0.0.23)
                if (Issuer.UserAgent != null)
                    writeString(Field.sIssuerUserAgent, Issuer.UserAgent);
            }

            //ClassificationDetails
            //String (V4.0.0.14)
            if (Details.ClassificationId != null)
                writeString(Field.sDetailsClassificationId, Details.ClassificationId);

            //String (V4.0.0.18)
            if (Details.ClassificationName != null)
                writeString(Field.sDetailsClassificationName, Details.ClassificationName);

            //Int32 (V4.0.0.14)
            if (Details.Sensitivity != 0)
                writeInt(Field.iDetailsSensitivity, Details.Sensitivity);

            //String Array (V4.0.0.18)
            if (Details.Tags != null)
                foreach (var tag in Details.Tags
                    .Where(t => !string.IsNullOrEmpty(t))
                    .OrderBy(x => x))//sorting ensures same content generates the same stamp
                    writeString(Field.sDetailsTag, tag);

            //END section
            bw.Write((byte)Field.zEnd);    //254
            // Flush so every written byte is in the stream before the buffer is read. GetBuffer
            // may be longer than the data, so the hash count comes from ms.Length minus the 16
            // reserved bytes.
            bw.Flush();

            //Compute the 16 byte ID
            id = computeId(ms.GetBuffer(), 16, (int)ms.Length - 16, SetupId);

            //write the id at the start of the stream
            ms.Position = 0;
            // Overwrites the 16 reserved zero bytes with the id, and ToArray then returns exactly
            // Length bytes.
            ms.Write(id.ToByteArray(), 0, 16);

            return ms.ToArray();
        }

        /// <summary>
        /// Compute a stamp's id given its binary representation (see <see cref="toBinary"/>)
        /// </summary>
        /// <param name="buffer">The buffer containing the binary stamp</param>
        /// <param name="offset">Offset of where the stamp begins in the buffer</param>
        /// <param name="count">Count of bytes to compute id against</param>
        /// <param name="setupId">Setup ID to use in computing the hash</param>
        /// <returns>Id of the stamp</returns>
        private static Guid computeId(byte[] buffer, int offset, int count, Guid setupId)
        {
            // The id is the first 16 bytes of HMAC-SHA256 over the encoded fields, keyed with the
            // 16 bytes of the SetupId. Changing any field, or the SetupId, changes the id.
            using (var hmac = HMAC.Create("HMACSHA256"))
            {
                hmac.Key = setupId.ToByteArray();
                var hash = hmac.ComputeHash(buffer, offset, count);

                var bytes = new byte[16];
                Buffer.BlockCopy(hash, 0, bytes, 0, 16);

                return new Guid(bytes);
            }
        }

        /// <summary>
        /// Parse a binary (TLV) encoded stamp back into our in-memory representation.
        /// </summary>
        /// <param name="data">encoded stamp</param>
        /// <param name="index">start index with the array</param>
        /// <param name="count">length of the data</param>
        /// <param name="verifyIntegrity">indicates if the decoding process expects to find an id actually the
        /// encoded content, this provides a sort of tamper protection for the stamp</param>
        /// <returns>the decoded stamp, or null if stamp wasn't valid</returns>
        private static ClassificationStamp fromBinary(byte[] data, int index, int count, bool verifyIntegrity)
        {
            try
            {
                // A read-only view over data from index for count bytes, so reading never runs
                // past count.
                var ms = new MemoryStream(data, index, count, false);
                var br = new BinaryReader(ms);

                //helper functions
                Guid readGuid()
                {
                    return new Guid(br.ReadBytes(16));
                }
                DateTime readDate()
                {
                    return DateTime.FromFileTimeUtc(br.ReadInt64());
                }
                byte[] readBytes()
                {
                    // Matches the 2-byte unsigned length prefix written by writeBytes.
                    int length = br.ReadUInt16();
                    return br.ReadBytes(length);
                }
                long readLong()
                {
                    return br.ReadInt64();
                }
                int readInt()
                {
                    return br.ReadInt32();
                }
                string readString()
                {
                    return br.ReadString();
                }

                // Bytes 0 to 15 are the stored id, compared against the recomputed one at the end
                // marker.
                var gid = readGuid();

                //BEGIN section
                var version = br.ReadByte() - (byte)Field.zBegin;
                // The begin byte minus 100 is the version, and only bytes 101 to 110 are accepted.
                if (version < 1 || version > 10)
                    throw new InvalidDataException("Invalid version: "+version);

                var cs = new ClassificationStamp { Version = version };
                // Tags arrive as repeated fields and are collected here, then assigned to
                // Details.Tags once at the end marker.
                var tags = new List<string>();

                //content tags
                while (true)
                {
                    var fieldId = (Field)br.ReadByte();
                    switch (fieldId)
                    {
                        // A field that appears twice overwrites the earlier value, and only tags
                        // accumulate.
                        case Field.gPreviousId: cs.PreviousId = readGuid(); break;
                        case Field.gSetupId: cs.SetupId = readGuid(); break;
                        case Field.dTimeUtc: cs.TimeUtc = readDate(); break;
                        // Content, Issuer and Details are created on the first field that belongs
                        // to them, so a group with no written fields decodes as null.
                        case Field.bContentHash: if (cs.Content == null) cs.Content = new ContentReference(); cs.Content.ContentHash = readBytes(); break;
                        case Field.lContentLength: if (cs.Content == null) cs.Content = new ContentReference(); cs.Content.ContentLength = readLong(); break;
                        case Field.bMinHash: if (cs.Content == null) cs.Content = new ContentReference(); cs.Content.MinHash = readBytes(); break;
                        case Field.sMinHashVersion: if (cs.Content == null) cs.Content = new ContentReference(); cs.Content.MinHashVersion = readString(); break;

                        case Field.sIssuerUser: if (cs.Issuer == null) cs.Issuer = new ClassificationStampIssuer(); cs.Issuer.User = readString(); break;
                        case Field.gIssuerOrgId: if (cs.Issuer == null) cs.Issuer = new ClassificationStampIssuer(); cs.Issuer.OrgId = readGuid(); break;
                        case Field.sIssuerPolicyId: if (cs.Issuer == null) cs.Issuer = new ClassificationStampIssuer(); cs.Issuer.PolicyId = readString(); break;
                        case Field.sIssuerUserAgent: if (cs.Issuer == null) cs.Issuer = new ClassificationStampIssuer(); cs.Issuer.UserAgent = readString(); break;

                        case Field.sDetailsClassificationId: if (cs.Details == null) cs.Details = new ClassificationDetails(); cs.Details.ClassificationId = readString(); break;
                        case Field.sDetailsClassificationName: if (cs.Details == null) cs.Details = new ClassificationDetails(); cs.Details.ClassificationName = readString(); break;
                        case Field.iDetailsSensitivity: if (cs.Details == null) cs.Details = new ClassificationDetails(); cs.Details.Sensitivity = readInt(); break;
                        
                        //tags we append to a temp list and assign to details.tags when we hit zEnd
                        case Field.sDetailsTag: tags.Add(readString()); break;

                        case Field.zEnd:
                            // With no tags Details.Tags stays null, so an encoded empty array
                            // decodes as null. Tags alone are enough to create Details.
                            if (tags.Count > 0)
                            {
                                if (cs.Details == null) cs.Details = new ClassificationDetails();
                                cs.Details.Tags = tags.ToArray();
                            }

                            // The integrity hash covers every byte from index + 16 up to index +
                            // count, including anything after the end marker. It is keyed with the
                            // SetupId read from the stamp, or its default when that field was
                            // absent.
                            if (cs.Details == null)
                                throw new InvalidDataException("Invalid stamp. No details present.");

                            //Tamper protection - assume that where id is present we want to evaluate the ID
                            if (verifyIntegrity && computeId(data, index + 16, count - 16, cs.SetupId) != gid)
                                throw new InvalidDataException("Invalid or corrupted stamp");

                            // Returns at the first end marker, and any bytes after it are not
                            // parsed.
                            return cs;

                        default:
                            if ((byte)fieldId > (byte)Field.zBegin || (byte)fieldId < (byte)Field.zEnd)
                                throw new InvalidDataException("Invalid stamp. Unexpected tag found.");

                            break;
                    }
                }
            }
            catch (EndOfStreamException)
            {
                // Running out of data before the end marker surfaces as InvalidDataException, like
                // other format errors.
                throw new InvalidDataException("Invalid stamp. Data truncated.");
            }
        }
        #endregion

        /// <summary>
        /// Compare two stamps - ignoring irrelevant property changes date/time and author etc.
        /// </summary>
        /// <param name="is1">First stamp</param>
        /// <param name="is2">Second stamp</param>
        /// <returns></returns>
        public static bool IsEquivalent(IClassificationStamp is1, IClassificationStamp is2)
        {
            if (is1 == null && is2 == null)
                return true;
            if (is1 == null || is2 == null)
                return false;
            // Both stamps are re-encoded and decoded with the integrity check, giving independent
            // mutable copies so the inputs are not changed.
            var s1 = FromSerializedString(is1.ToSerializedString());
            var s2 = FromSerializedString(is2.ToSerializedString());

            // Time, user and user agent are set to fixed values on both sides so they do not
            // affect the result. SetupId, PreviousId, content and details must still match.
            s2.TimeUtc = s1.TimeUtc = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            if (s1.Issuer != null)
            {
                // Set to "" rather than null so both sides write the same field whether or not
                // they had one.
                s1.Issuer.UserAgent = "";
                s1.Issuer.User = "";
            }

            if (s2.Issuer != null)
            {
                s2.Issuer.UserAgent = "";
                s2.Issuer.User = "";
            }

            // Comparing the strings also compares the ids, which depend on every field and the
            // SetupId.
            return s1.ToSerializedString() == s2.ToSerializedString();
        }
    }
}
