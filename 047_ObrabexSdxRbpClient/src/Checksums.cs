namespace Obrabex.Sdx.Rbp.Client
{
    /// <summary>
    /// CRC-32 (IEEE, zlib chaining: the seed is a previous result) over a string's UTF-16LE code units.
    /// </summary>
    internal static class Checksums
    {
        private static readonly uint[] Table = CreateTable();

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        public static uint Crc32_Unicode(string text, uint seed)
        {
            var crc = ~seed;
            foreach (var ch in text)
            {
                crc = Table[(crc ^ ch) & 0xff] ^ (crc >> 8);
                crc = Table[(crc ^ (uint)(ch >> 8)) & 0xff] ^ (crc >> 8);
            }
            return ~crc;
        }
    }
}
