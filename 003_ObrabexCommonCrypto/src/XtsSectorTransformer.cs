/*
 * Implements XTS-style sector encryption and decryption over AES block transforms. The sector
 * address is encrypted with the tweak transform to get the first tweak. Each full block is XORed
 * with the tweak, transformed with the data key and XORed again, and GFMult then advances the
 * tweak for the next block. A trailing partial block is handled by ciphertext stealing: its bytes
 * are swapped with the previous block, which is transformed again. The shared base owns the two
 * transforms and the algorithm, and both subclasses reuse its scratch buffer and zeroize it after
 * each Transform.
 */
using System;
using System.Security.Cryptography;

namespace Obrabex.Common.Crypto
{
    abstract class XtsSectorTransformerBase
    {
        protected ICryptoTransform _key;
        protected ICryptoTransform _tweak;
        /// <summary>
        /// When true, Transform does the tweak XORs in separate passes around one TransformBlock
        /// over all full blocks. When false, it transforms one block at a time between the XORs.
        /// Both paths give the same output.
        /// </summary>
        protected bool _bSlowCall;

        /// <summary>
        /// Owned by this instance; Dispose(true) calls Clear on it.
        /// </summary>
        protected SymmetricAlgorithm _algorithm;

        bool _disposed;

        /// <summary>
        /// Scratch space passed to Block.Transform for single-block work. Every call on an instance
        /// shares it, and each Transform zeroizes it at the end.
        /// </summary>
        protected readonly byte[] _tmpbuf = new byte[16]; // AES block size in bytes. (would need changing for other algorithms)

        protected XtsSectorTransformerBase(SymmetricAlgorithm algorithmToDispose, ICryptoTransform key, ICryptoTransform tweak)
        {
            _bSlowCall = !(key is RijndaelManagedTransform);
            _algorithm = algorithmToDispose;
            _key = key;
            _tweak = tweak;
        }


        #region IDisposable Members

        ~XtsSectorTransformerBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void throwIfDisposed()
        {
            if (_disposed)
            {
                throw new System.ObjectDisposedException(this.GetType().ToString());
            }
        }

        /// <summary>
        /// Only the disposing path releases the transforms and clears the algorithm. From the
        /// finalizer it just marks the instance disposed, since those objects may already be
        /// finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                if (_key != null)
                {
                    _key.Dispose();
                }
                if (_tweak != null)
                {
                    _tweak.Dispose();
                }
                if (_algorithm != null)
                {
                    _algorithm.Clear();
                }
            }
            _disposed = true;
        }
        #endregion
    }


    unsafe class XtsSectorDecryptor : XtsSectorTransformerBase, ISectorTransformer, IDisposable
    {
        internal XtsSectorDecryptor(SymmetricAlgorithm algorithm, ICryptoTransform key, ICryptoTransform tweak)
            : base(algorithm, key, tweak)
        {
        }

        /// <summary>
        /// Example: a 520-byte sector with a 16-byte Block gives 32 full blocks and
        /// partialFinalBlock true, with an 8-byte tail.
        /// </summary>
        public void Transform(UInt64 sectorAddress, byte[] sector)
        {
            int blockSize = sizeof(Block);
            int blocks = sector.Length / blockSize;
            bool partialFinalBlock = sector.Length % blockSize != 0;

            // The tweak starts from the sector address and is encrypted with the tweak key, so
            // each sector gets its own tweak sequence.
            Block tweak = new Block(sectorAddress);

            Block tweakSwapData = new Block();

            tweak.Transform(_tweak, _tmpbuf);

            // Decrypt blocks
            fixed (byte* dataptr = sector)
            {
                Block* blockptr = (Block*)dataptr;

                if (_bSlowCall) // ie: not AES
                {
                    // tweakSwapData walks a copy of the tweak sequence for the pre-XOR pass,
                    // leaving tweak at its first value for the post-XOR pass after the bulk
                    // decrypt.
                    tweakSwapData = tweak;
                    for (int i = 0; i < blocks; i++, blockptr++)
                    {
                        // Before a partial tail, the last full block gets one extra tweak step, so
                        // it is decrypted with the following tweak, which the encryptor used for
                        // that block after stealing.
                        if (i == blocks - 1 && partialFinalBlock)
                        {
                            tweakSwapData.GFMult();
                        }
                        blockptr->Xor(&tweakSwapData);
                        tweakSwapData.GFMult();
                    }

                    // Decipher in one parallelizeable go
                    _key.TransformBlock(sector, 0, blockSize * blocks, sector, 0);

                    blockptr = (Block*)dataptr;
                    for (int i = 0; i < blocks; i++, blockptr++)
                    {
                        // Saves the current tweak for the stolen block, then advances so this
                        // block uses the next tweak, mirroring the pre-XOR pass above.
                        if (i == blocks - 1 && partialFinalBlock)
                        {
                            tweakSwapData = tweak;
                            tweak.GFMult();
                        }
                        blockptr->Xor(&tweak);
                        tweak.GFMult();
                    }
                }
                else
                {
                    for (int i = 0; i < blocks; i++, blockptr++)
                    {

                        // Same tweak swap as the slow path: the current tweak is saved for the
                        // stolen block and the next one decrypts this block.
                        if (i == blocks - 1 && partialFinalBlock)
                        {
                            tweakSwapData = tweak;
                            tweak.GFMult();
                        }

                        blockptr->Xor(&tweak);

                        // Decipher
                        _key.TransformBlock(sector, i * blockSize, blockSize, sector, i * blockSize);

                        blockptr->Xor(&tweak);

                        tweak.GFMult();
                    }
                }


                // Reverse ciphertext stealing. The decrypted last full block holds the plaintext
                // tail followed by stolen ciphertext. Swapping its head with the tail bytes leaves
                // the plaintext tail in place, and the rebuilt block is decrypted with the saved
                // earlier tweak. This needs at least one full block before the tail.
                if (partialFinalBlock)
                {
                    Block* previousBlock = blockptr - 1;
                    Memory.memswap((byte*)blockptr, (byte*)previousBlock, sector.Length - blockSize * blocks);
                    previousBlock->Xor(&tweakSwapData);
                    previousBlock->Transform(_key, _tmpbuf);
                    previousBlock->Xor(&tweakSwapData);
                }
            }

            // Clears the shared scratch buffer after each sector.
            Secret.Zeroize(_tmpbuf);
        }

    }

    unsafe class XtsSectorEncryptor : XtsSectorTransformerBase, ISectorTransformer, IDisposable
    {
        internal XtsSectorEncryptor(SymmetricAlgorithm algorithm, ICryptoTransform key, ICryptoTransform tweak)
            : base(algorithm, key, tweak)
        {
        }

        /// <summary>
        /// No extra tweak step is needed here: after the block loop, tweak already holds the next
        /// value, which the stolen final block uses.
        /// </summary>
        public void Transform(UInt64 sectorAddress, byte[] sector)
        {
            int blockSize = sizeof(Block);
            int blocks = sector.Length / blockSize;

            Block tweak = new Block(sectorAddress);

            tweak.Transform(_tweak, _tmpbuf);

            // Encrypt blocks
            fixed (byte* dataptr = sector)
            {
                Block* blockptr = (Block*)dataptr;

                if (_bSlowCall) // ie: not AES
                {
                    // Xor Encrypt in a non-parallel way
                    Block tweakSwapData = tweak;
                    // Walks a copy of the tweak so the original stays available for the post-XOR
                    // pass.
                    for (int i = 0; i < blocks; i++, blockptr++)
                    {
                        blockptr->Xor(&tweakSwapData);
                        tweakSwapData.GFMult();
                    }

                    // Encrypt in one parallelizeable go
                    _key.TransformBlock(sector, 0, blockSize * blocks, sector, 0);

                    // Xor
                    blockptr = (Block*)dataptr;
                    for (int i = 0; i < blocks; i++, blockptr++)
                    {
                        blockptr->Xor(&tweak);
                        tweak.GFMult();
                    }
                }
                else
                {
                    for (int i = 0; i < blocks; i++, blockptr++)
                    {
                        blockptr->Xor(&tweak);

                        // Encrypt
                        _key.TransformBlock(sector, i * blockSize, blockSize, sector, i * blockSize);

                        blockptr->Xor(&tweak);

                        tweak.GFMult();
                    }
                }

                // Ciphertext stealing: the tail receives the leading ciphertext bytes of the last
                // full block, and that block, now holding the plaintext tail plus the remaining
                // ciphertext, is encrypted again with the advanced tweak. For a 520-byte sector,
                // bytes 496-503 swap with 512-519.
                if (sector.Length % blockSize != 0)
                {
                    Block* previousBlock = blockptr - 1;
                    Memory.memswap((byte*)blockptr, (byte*)previousBlock, sector.Length - blockSize * blocks);
                    previousBlock->Xor(&tweak);
                    previousBlock->Transform(_key, _tmpbuf);
                    previousBlock->Xor(&tweak);
                }
            }

            // Clears the shared scratch buffer after each sector.
            Secret.Zeroize(_tmpbuf);
        }
    }
}
