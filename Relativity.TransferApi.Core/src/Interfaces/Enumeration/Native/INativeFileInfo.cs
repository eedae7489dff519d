using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Native;

namespace Relativity.TransferApi.Core.Interfaces.Enumeration.Native
{
	internal interface INativeFileInfo
	{
		/// <summary>
		/// A long, so sizes past what an int can hold still fit.
		/// </summary>
		long FileSize { get; }
	}
}
