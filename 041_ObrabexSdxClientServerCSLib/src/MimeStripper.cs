using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Obrabex.Sdx.ClientServer.CSLib
{
	/// <summary>
	/// Filters the header block of an RFC 822 message and optionally drops its body.
	/// </summary>
	public static class MimeStripper
	{
		/// <summary>Returns the message headers only (the body is removed).</summary>
		public static byte[] StripMessageBody(byte[] message)
		{
			using (var input = new MemoryStream(message, false))
			using (var output = new MemoryStream())
			{
				Strip(input, output, (h, v) => true, true);
				return output.ToArray();
			}
		}

		/// <summary>
		/// Copies the headers for which keepHeader returns true (name, raw value bytes incl. folded
		/// lines), then the blank line and, unless stripBody, the body.
		/// </summary>
		public static void Strip(Stream input, Stream output, Func<string, byte[], bool> keepHeader, bool stripBody)
		{
			var header = new List<byte>();
			byte[] line;
			while ((line = readLine(input)) != null && !isBlank(line))
			{
				if (header.Count > 0 && line[0] != (byte)' ' && line[0] != (byte)'\t')
				{
					writeHeader(output, header.ToArray(), keepHeader);
					header.Clear();
				}
				header.AddRange(line);
			}
			if (header.Count > 0)
			{
				writeHeader(output, header.ToArray(), keepHeader);
			}
			if (line == null)
			{
				return;
			}
			output.Write(line, 0, line.Length);
			if (!stripBody)
			{
				input.CopyTo(output);
			}
		}

		private static void writeHeader(Stream output, byte[] header, Func<string, byte[], bool> keepHeader)
		{
			var colon = Array.IndexOf(header, (byte)':');
			var name = colon < 0 ? string.Empty : Encoding.ASCII.GetString(header, 0, colon).Trim();
			var value = new byte[colon < 0 ? 0 : header.Length - colon - 1];
			Array.Copy(header, colon + 1, value, 0, value.Length);
			if (keepHeader(name, value))
			{
				output.Write(header, 0, header.Length);
			}
		}

		private static bool isBlank(byte[] line) => line.Length <= 2 && Array.TrueForAll(line, b => b == '\r' || b == '\n');

		private static byte[] readLine(Stream input)
		{
			var bytes = new List<byte>();
			int b;
			while ((b = input.ReadByte()) != -1)
			{
				bytes.Add((byte)b);
				if (b == '\n')
				{
					break;
				}
			}
			return bytes.Count == 0 ? null : bytes.ToArray();
		}
	}
}
