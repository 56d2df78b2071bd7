/*
 * Hands out the ASCII encoding and builds UTF-32 encodings with a chosen byte order and
 * byte-order-mark setting.
 */
using System.Text;

namespace Obrabex.Sdx.Mail
{
	internal static class EncodingFactory
	{
		public static Encoding ASCII
		{
			get { return Encoding.ASCII; }
		}

		public static Encoding CreateUTF32(bool bigEndian, bool byteOrderMark)
		{
			return new UTF32Encoding(bigEndian, byteOrderMark);
		}
	}
}
