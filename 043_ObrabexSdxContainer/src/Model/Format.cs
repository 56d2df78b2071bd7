/*
 * Defines the container's leading chunk header and its unencrypted header with their byte layouts,
 * plus shared binary helpers. Every field goes through BinaryWriter and BinaryReader over UTF-8,
 * with the underlying stream left open. Strings and byte arrays carry a presence or length marker
 * so null round-trips. The unencrypted header is built in memory so it can be prefixed with its
 * length. Util reads exact byte counts, turning a short stream into a corruption error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Obrabex.Sdx.Container
{
	public enum ChunkType : byte
	{
		UnencryptedHeader = 1,
		UnencryptedHeaderWithExtensions = 2,
		EnvelopedUnencryptedHeader = 3,
	}

	/// <summary>The first bytes of a container: magic, chunk type and algorithm.</summary>
	public class DataChunkHeader
	{
		/// <summary>
		/// Callers check this after Read; Read itself accepts any value.
		/// </summary>
		public const ushort ContainerMagic = 17491;

		public ushort Magic = ContainerMagic;
		public ChunkType Type;
		public AlgorithmId Algorithm;

		public static DataChunkHeader Read(Stream input)
		{
			var r = Format.Reader(input);
			// Layout: two-byte magic, one-byte type, then the six-byte AlgorithmId, nine bytes in
			// all.
			var h = new DataChunkHeader { Magic = r.ReadUInt16(), Type = (ChunkType)r.ReadByte() };
			h.Algorithm = AlgorithmId.Read(r);
			return h;
		}

		public void Write(Stream output)
		{
			var w = Format.Writer(output);
			w.Write(Magic);
			w.Write((byte)Type);
			Algorithm.Write(w);
			w.Flush();
		}
	}

	/// <summary>Envelope data added to the unencrypted header by EnvelopeEncryptFilter.</summary>
	public class EnvelopeReserved
	{
		public EncryptionAlgorithmId EncryptionId;
		/// <summary>
		/// Sectors are 1 &lt;&lt; SectorSizePower2 bytes.
		/// </summary>
		public byte SectorSizePower2;
		public long SectorCount;
		/// <summary>Bytes in the last sector; 0 means a full sector.</summary>
		public UInt16 LastSectorSize;
		public byte[] EnvelopeData;
		public ChunkType OriginalChunkType;
	}

	/// <summary>The unencrypted header: what a reader needs before it has a key. Stored length-prefixed.</summary>
	public class ContainerUnencryptedHeader
	{
		public string MediaLabel;
		public SDXParameters SDXParameters = new SDXParameters();
		public byte[] CustomData;
		public byte[] PacketData;
		public AlgorithmId HeaderProtectionAlgorithm;
		public List<KeyValuePair<Guid, byte[]>> Extensions = new List<KeyValuePair<Guid, byte[]>>();
		public EnvelopeReserved Envelope;

		public static ContainerUnencryptedHeader Read(Stream input)
		{
			var len = new byte[4];
			// A four-byte length comes first, and the whole header is read into memory and parsed
			// from there, so a short stream fails before parsing starts.
			Streams.Util.ReadBuffer(input, len, 0, 4, null, false);
			// BitConverter uses machine byte order, matching the BitConverter.GetBytes in Write.
			var data = new byte[BitConverter.ToInt32(len, 0)];
			Streams.Util.ReadBuffer(input, data, 0, data.Length, null, false);
			var r = Format.Reader(new MemoryStream(data));
			var h = new ContainerUnencryptedHeader
			{
				MediaLabel = Format.ReadString(r),
				SDXParameters = new SDXParameters
				{
					MediaId = new Guid(r.ReadBytes(16)),
					OrganizationId = new Guid(r.ReadBytes(16)),
					ServerName = Format.ReadString(r)
				},
				CustomData = Format.ReadBytes(r),
				PacketData = Format.ReadBytes(r),
				HeaderProtectionAlgorithm = AlgorithmId.Read(r)
			};
			// Extensions follow as a count, then a 16-byte Guid and length-prefixed bytes for
			// each.
			for (int n = r.ReadInt32(); n > 0; n--)
				h.Extensions.Add(new KeyValuePair<Guid, byte[]>(new Guid(r.ReadBytes(16)), Format.ReadBytes(r)));
			// A boolean flag says whether the envelope block follows; a null Envelope is written
			// as false, which is how OpenEnvelope drops it.
			if (r.ReadBoolean())
				h.Envelope = new EnvelopeReserved
				{
					EncryptionId = (EncryptionAlgorithmId)r.ReadInt32(),
					SectorSizePower2 = r.ReadByte(),
					SectorCount = r.ReadInt64(),
					LastSectorSize = r.ReadUInt16(),
					EnvelopeData = Format.ReadBytes(r),
					OriginalChunkType = (ChunkType)r.ReadByte()
				};
			return h;
		}

		public void Write(Stream output)
		{
			// Built in a MemoryStream first so its length is known for the four-byte prefix.
			var ms = new MemoryStream();
			var w = Format.Writer(ms);
			Format.WriteString(w, MediaLabel);
			w.Write(SDXParameters.MediaId.ToByteArray());
			w.Write(SDXParameters.OrganizationId.ToByteArray());
			Format.WriteString(w, SDXParameters.ServerName);
			Format.WriteBytes(w, CustomData);
			Format.WriteBytes(w, PacketData);
			HeaderProtectionAlgorithm.Write(w);
			w.Write(Extensions.Count);
			foreach (var e in Extensions)
			{
				w.Write(e.Key.ToByteArray());
				Format.WriteBytes(w, e.Value);
			}
			w.Write(Envelope != null);
			if (Envelope != null)
			{
				w.Write((int)Envelope.EncryptionId);
				w.Write(Envelope.SectorSizePower2);
				w.Write(Envelope.SectorCount);
				w.Write(Envelope.LastSectorSize);
				Format.WriteBytes(w, Envelope.EnvelopeData);
				w.Write((byte)Envelope.OriginalChunkType);
			}
			w.Flush();
			output.Write(BitConverter.GetBytes((int)ms.Length), 0, 4);
			ms.WriteTo(output);
		}
	}

	/// <summary>What a filter saw of its input: byte count and hash.</summary>
	public class InputDataProperties
	{
		public long Counter;
		public byte[] Hash;
	}

	static class Format
	{
		public static BinaryReader Reader(Stream s) { return new BinaryReader(s, Encoding.UTF8, true); }
		public static BinaryWriter Writer(Stream s) { return new BinaryWriter(s, Encoding.UTF8, true); }

		/// <summary>
		/// A false flag stands for null; otherwise BinaryReader's own length-prefixed string
		/// follows, so null and "" stay distinct.
		/// </summary>
		public static string ReadString(BinaryReader r) { return r.ReadBoolean() ? r.ReadString() : null; }
		public static void WriteString(BinaryWriter w, string s)
		{
			w.Write(s != null);
			if (s != null)
				w.Write(s);
		}

		public static byte[] ReadBytes(BinaryReader r)
		{
			int n = r.ReadInt32();
			// Any negative length reads as null.
			return n < 0 ? null : r.ReadBytes(n);
		}
		public static void WriteBytes(BinaryWriter w, byte[] b)
		{
			// Length -1 marks null and 0 marks an empty array, so [0xAB] is written as 1 then
			// 0xAB, and null as -1 alone.
			w.Write(b == null ? -1 : b.Length);
			if (b != null)
				w.Write(b);
		}
	}
}

namespace Obrabex.Sdx.Container.Streams
{
	static class Util
	{
		/// <summary>Index of the first signalled handle.</summary>
		public static int WaitAny(WaitHandle first, WaitHandle second)
		{
			// Returns 0 when first is signalled and 1 for second; if both are signalled,
			// WaitHandle.WaitAny gives the lower index.
			return WaitHandle.WaitAny(new[] { first, second });
		}

		/// <summary>Reads count bytes; a shorter stream is corrupt unless allowEndOfStream.</summary>
		public static int ReadBuffer(Stream input, byte[] buffer, int offset, int count, ICancelTrigger cancel, bool allowEndOfStream)
		{
			int total = 0;
			// Stream.Read may return fewer bytes than asked, so this loops until count bytes
			// arrive.
			while (total < count)
			{
				// Cancellation is checked before every read.
				if (cancel != null)
					cancel.ThrowIfCancelled();
				int n = input.Read(buffer, offset + total, count - total);
				if (n == 0)
				{
					if (allowEndOfStream)
						break;
					throw new ContainerCorruptedException("Unexpected end of container data");
				}
				total += n;
			}
			// The total is less than count only when allowEndOfStream let an early end stop the
			// loop.
			return total;
		}
	}
}
