/*
 * Turns a minhash signature into one locality-sensitive hash per band. Each band's run of rows
 * values is hashed with Djb2 and masked to its low bits, and the band index goes into the high
 * bits.
 */
using Obrabex.Common.Crypto;
using System;
using System.Linq;

namespace Obrabex.Sdx.DocumentFormat.Hashing
{
	public class LshShifted
	{
		private readonly int _bands;
		private readonly int _rows;
		private readonly int _lshBandShift;
		private readonly uint _lshMask;

		public LshShifted(int bands, int rows)
		{
			if (rows == 0 || bands == 0)
				throw new InvalidOperationException("Bands and rows must be set");
			_bands = bands;
			_rows = rows;
			// bits is log2(bands*rows) rounded up. For example, 20 bands of 5 rows give 100, so
			// bits is 7, the mask is 0x01FFFFFF and the band shift is 25.
			var bits = (int)(Math.Log(bands * rows, 2) + 0.99999999);
			_lshMask = (uint)(0xffffffffL >> bits);
			_lshBandShift = 32 - bits;
		}

		public int Rows
		{
			get { return _rows; }
		}

		public int Bands
		{
			get { return _bands; }
		}

		public int[] Calculate(int[] minhash)
		{
			if (minhash == null || minhash.Length == 0)
				return null;

			// A short signature is doubled until every band has values. For example, 30 values
			// become 60 and then 120 when 100 are needed.
			while (minhash.Length < _rows * _bands)
			{
				minhash = minhash.Concat(minhash).ToArray();
			}

			return Enumerable.Range(0, _bands)
				.Select(i => Checksums.Djb2Hash(minhash.Skip(i * _rows).Take(_rows)) & (int)_lshMask | (i << _lshBandShift))
				.ToArray();
		}
	}
}
