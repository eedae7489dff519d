using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Native;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Serilog;

namespace Relativity.TransferApi.Core.Interfaces.Enumeration
{
	internal interface IFileSizeProviderFactory
	{
		/// <summary>
		/// Takes no arguments, so the provider chosen cannot depend on the path.
		/// </summary>
		IFileSizeProvider GetFileSizeProvider();
	}
}
