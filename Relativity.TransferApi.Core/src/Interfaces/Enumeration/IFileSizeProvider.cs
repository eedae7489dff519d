using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Native;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Native;
using Serilog;
using System.IO.Abstractions;

namespace Relativity.TransferApi.Core.Interfaces.Enumeration
{
	internal interface IFileSizeProvider
	{
		/// <summary>
		/// Size is long, but IBucketsRepository.Update takes ulong; convert only non-negative
		/// values.
		/// </summary>
		long GetFileSize(string path);
	}
}
