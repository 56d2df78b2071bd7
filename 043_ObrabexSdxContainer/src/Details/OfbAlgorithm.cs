using System;
using System.Security.Cryptography;
using Obrabex.Common.Crypto;

namespace Obrabex.Sdx.Container.Details
{
	/// <summary>
	/// AES in OFB mode, which .NET Framework's AES classes lack, built on AES-ECB: the keystream is
	/// E_K of the previous keystream block, starting from the IV; no padding, and decrypting is the
	/// same operation as encrypting. Other modes (ECB for the single IV block) go to the inner AES.
	/// </summary>
	sealed class OfbAlgorithm : SymmetricAlgorithm
	{
		readonly SymmetricAlgorithm _aes = CryptoFactory.CreateAES();

		public OfbAlgorithm(int keySizeBits)
		{
			LegalBlockSizesValue = _aes.LegalBlockSizes;
			LegalKeySizesValue = _aes.LegalKeySizes;
			BlockSizeValue = 128;
			KeySizeValue = keySizeBits;
			ModeValue = CipherMode.OFB;
			PaddingValue = PaddingMode.None;
		}

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV) => create(true, rgbKey, rgbIV);

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV) => create(false, rgbKey, rgbIV);

		ICryptoTransform create(bool encrypt, byte[] key, byte[] iv)
		{
			if (Mode == CipherMode.OFB)
				return new OfbTransform(keystream(key), iv);
			_aes.Mode = Mode;
			_aes.Padding = Padding;
			return encrypt ? _aes.CreateEncryptor(key, iv) : _aes.CreateDecryptor(key, iv);
		}

		ICryptoTransform keystream(byte[] key)
		{
			_aes.Mode = CipherMode.ECB;
			_aes.Padding = PaddingMode.None;
			return _aes.CreateEncryptor(key, null);
		}

		public override void GenerateKey() { _aes.GenerateKey(); KeyValue = _aes.Key; }

		public override void GenerateIV() { _aes.GenerateIV(); IVValue = _aes.IV; }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_aes.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>XORs the data with the keystream; any length, the last block may be short.</summary>
		sealed class OfbTransform : ICryptoTransform
		{
			readonly ICryptoTransform _ecb;
			readonly byte[] _register;
			readonly byte[] _next = new byte[16];
			int _used;

			public OfbTransform(ICryptoTransform ecb, byte[] iv)
			{
				_ecb = ecb;
				_register = (byte[])iv.Clone();
				_used = _register.Length;
			}

			public int InputBlockSize => 16;
			public int OutputBlockSize => 16;
			public bool CanTransformMultipleBlocks => true;
			public bool CanReuseTransform => false;

			public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
			{
				for (int i = 0; i < inputCount; i++)
				{
					if (_used == _register.Length)
					{
						_ecb.TransformBlock(_register, 0, _register.Length, _next, 0);
						Buffer.BlockCopy(_next, 0, _register, 0, _next.Length);
						_used = 0;
					}
					outputBuffer[outputOffset + i] = (byte)(inputBuffer[inputOffset + i] ^ _register[_used++]);
				}
				return inputCount;
			}

			public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
			{
				var output = new byte[inputCount];
				TransformBlock(inputBuffer, inputOffset, inputCount, output, 0);
				return output;
			}

			public void Dispose()
			{
				Secret.Zeroize(_register);
				Secret.Zeroize(_next);
				_ecb.Dispose();
			}
		}
	}
}
