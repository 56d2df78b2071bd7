/*
 * Builds a MinHash signature from a seed-derived set of pseudo-random 32-bit masks. For each mask
 * it keeps the smallest value of input XOR mask seen across all Add calls. Equal seeds and sizes
 * give equal masks, so such signatures can be compared slot by slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Obrabex.Common.Crypto;


namespace Obrabex.Sdx.DocumentFormat.Hashing
{
	public class MinHash
	{
		private readonly uint[] _xors;
		private readonly uint[] _minHashes;

		public MinHash(int size, Guid seed)
		{
			_xors = generate(seed, size);
			_minHashes = Enumerable.Repeat(uint.MaxValue, _xors.Length).ToArray();
		}

		private static uint[] generate(Guid seed, int size)
		{
			// The seed's 16 bytes serve as both AES key and IV to encrypt zeroed input. Only the
			// first size*4 output bytes are kept as masks.
			byte[] data = new byte[size * 4 + 16];
			using (var symmetricAlgorithm = CryptoFactory.CreateAES())
				using (var crypt = symmetricAlgorithm.CreateEncryptor(seed.ToByteArray(), seed.ToByteArray()))
			{
				var data2 = crypt.TransformFinalBlock(data, 0, data.Length);
				var data3 = new uint[size];
				Buffer.BlockCopy(data2, 0, data3, 0, size * 4);
				return data3;
			}
		}

		public int Count
		{
			get { return _minHashes.Length; }
		}

		public int[] GetValue()
		{
			// Slots that Add never lowered stay at uint.MaxValue, which reads back as -1.
			return _minHashes.Length == 0 ? null : _minHashes.Select(x => (int)x).ToArray();
		}

		public void Add(IEnumerable<int> sids)
		{
			foreach (var x in sids)
			{
				for (int i = 0; i < _xors.Length; i++)
				{
					var m = _xors[i] ^ (uint)x;
					if (_minHashes[i] > m)
						_minHashes[i] = m;
				}
			}
		}

		public static double Similarity(IEnumerable<int> l1, IEnumerable<int> l2)
		{
			var s1 = new HashSet<int>(l1);
			var s2 = new HashSet<int>(l2);
			// This is the Jaccard ratio of the distinct values. Two empty inputs give 0/0, which
			// is NaN in double division.
			return (double)s1.Intersect(s2).Count() / s1.Union(s2).Count();
		}
	}
}
