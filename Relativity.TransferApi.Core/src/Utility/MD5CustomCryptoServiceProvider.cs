using System;
using System.Security.Cryptography;

namespace Relativity.TransferApi.Core.Utility
{
	// NativeMD5.HashData and MD5.HashData are relevant only for .NET 5+. Therefore, we mimic it with our own class.

	internal class MD5CustomCryptoServiceProvider : IDisposable
	{
		private MD5 _hashingAlgorithm;
		
		public MD5CustomCryptoServiceProvider()
		{
			// The native implementation is used on Windows and the platform default elsewhere.
			_hashingAlgorithm = CrossPlatform.Instance.IsWindows ? new NativeMD5() : MD5.Create();
		}

		public byte[] ComputeHash(System.IO.Stream inputStream)
		{
			return _hashingAlgorithm.ComputeHash(inputStream);
		}

		public byte[] ComputeHash(byte[] buffer)
		{
			return _hashingAlgorithm.ComputeHash(buffer);
		}

		/// <summary>
		/// Safe to call twice; after disposal ComputeHash throws NullReferenceException.
		/// </summary>
		public void Dispose()
		{
			if (_hashingAlgorithm != null)
			{
				_hashingAlgorithm.Dispose();
				_hashingAlgorithm = null;
			}
		}
	}
}
