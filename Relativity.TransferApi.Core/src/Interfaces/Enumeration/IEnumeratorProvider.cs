using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Interfaces.QualityCheck;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Enumerators;
using Relativity.TransferApi.Core.Interfaces;
using Relativity.TransferApi.Interfaces.Exceptions;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Enumeration
{
	internal interface IEnumeratorProvider
	{
		/// <summary>
		/// Synchronous counterpart of IAsyncEnumeratorProvider with the same inputs. The token is
		/// taken at creation because IEnumerator.MoveNext has no token parameter; the enumerator is
		/// IDisposable.
		/// </summary>
		IEnumerator<INode> GetEnumerator(IEnumerable<INode> nodes, CancellationToken token);
	}
}
