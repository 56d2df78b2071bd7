/*
 * Tracks progress for one create: CreateBlockCallback stores the total length and returns a
 * predicate that turns absolute stream positions into an accumulated Position, calling the user's
 * callback each time.
 */
using System;

namespace Obrabex.Sdx.Server.Utilities
{
	internal class StorageCreateProgress : IStorageCreateProgress
	{
		private long? _length;
		private long _pos;
		private int _multiplier;
		private bool _inRequest;

		public StorageCreateProgress(int multiplier = 1)
		{
			_multiplier = multiplier;
			_inRequest = false;
		}

		public bool InRequest
		{
			get
			{
				return _inRequest;
			}

			set
			{
				_inRequest = value;
			}
		}

		public long? Length
		{
			get
			{
				// Only Length is scaled, so 900 bytes with multiplier 2 reports 1800 while
				// Position stays unscaled.
				return _length == null ? (long?)null : _length.Value * _multiplier;
			}
		}

		public long Position
		{
			get
			{
				return _pos;
			}
		}

		internal Predicate<long> CreateBlockCallback(Action<IStorageCreateProgress> progressFunc, long? setLength)
		{
			Predicate<long> callback = null;
			_inRequest = false;
			if (setLength != null) _length = setLength.Value;
			if (progressFunc != null)
			{
				// The callback fires once before any bytes move, with InRequest false.
				progressFunc(this);
				long prev = 0;
				if (progressFunc != null)
				{
					callback = (p) =>
					{
						// Only forward movement adds to Position; repeated positions still notify,
						// and the predicate always returns true.
						if (p > prev)
						{
							_inRequest = true;
							_pos += p - prev;
							prev = p;
						}
						progressFunc(this);
						return true;
					};
				}
			}
			return callback;
		}
	}
}
