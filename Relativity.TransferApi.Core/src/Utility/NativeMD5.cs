using System.Security.Cryptography;

namespace Relativity.TransferApi.Core.Utility
{
	/// <summary>
	/// MD5 computed by the Windows crypto provider.
	/// </summary>
	internal sealed class NativeMD5 : MD5
	{
		private readonly MD5CryptoServiceProvider _provider = new MD5CryptoServiceProvider();

		public override void Initialize() => _provider.Initialize();

		/// <summary>
		/// Null output buffer: the block only feeds the hash and nothing is copied out.
		/// </summary>
		protected override void HashCore(byte[] array, int ibStart, int cbSize) =>
			_provider.TransformBlock(array, ibStart, cbSize, null, 0);

		protected override byte[] HashFinal()
		{
			// An empty final block completes the hash. Reinitializing afterwards lets the same
			// instance hash again.
			_provider.TransformFinalBlock(new byte[0], 0, 0);
			byte[] hash = _provider.Hash;
			_provider.Initialize();
			return hash;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_provider.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
