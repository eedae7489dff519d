using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Exceptions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Relativity.TransferApi.Core.Interfaces.Utility
{
	internal interface ITransferFailureRepository
	{
		/// <summary>
		/// A false result means the exception was not recorded.
		/// </summary>
		bool TryAdd(Exception exception);
	}
}
