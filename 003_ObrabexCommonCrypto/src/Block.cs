using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Obrabex.Common.Crypto
{
    /// <summary>One 16-byte cipher block, little-endian, as the XTS/CBC sector transforms use it.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct Block
    {
        private ulong _lo;
        private ulong _hi;

        public Block(ulong sector)
        {
            _lo = sector;
            _hi = 0;
        }

        /// <summary>Runs the block through one transform in place (tmp is 16 bytes of scratch).</summary>
        public void Transform(ICryptoTransform transform, byte[] tmp)
        {
            fixed (byte* p = tmp)
            {
                *(Block*)p = this;
                transform.TransformBlock(tmp, 0, 16, tmp, 0);
                this = *(Block*)p;
            }
        }

        public void Xor(Block* other)
        {
            _lo ^= other->_lo;
            _hi ^= other->_hi;
        }

        /// <summary>Multiplies by alpha in GF(2^128) (IEEE 1619).</summary>
        public void GFMult()
        {
            ulong carry = _hi >> 63;
            _hi = (_hi << 1) | (_lo >> 63);
            _lo = (_lo << 1) ^ (carry * 0x87);
        }

        public byte[] ToArray()
        {
            var result = new byte[16];
            fixed (byte* p = result)
                *(Block*)p = this;
            return result;
        }
    }
}
