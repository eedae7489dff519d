using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Core.Utility.Machine;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace Relativity.TransferApi.Core.Interfaces.Utility.Machine
{
	internal interface INetworkInterfaceInfoProvider
	{
		/// <summary>
		/// All interfaces come back as one string, not as a list.
		/// </summary>
		string GetNetworkInterfaces();
	}
}
