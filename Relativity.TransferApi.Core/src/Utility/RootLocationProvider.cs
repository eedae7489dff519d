using System;
using System.Collections.Generic;
using System.Linq;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Transfers;
using Serilog;

namespace Relativity.TransferApi.Core.Utility
{
	/// <summary>
	/// The root (drive, share or "/") of the local side of a transfer: the source of an upload,
	/// the destination of a download. Empty when it cannot be told.
	/// </summary>
	internal class RootLocationProvider : IRootLocationProvider
	{
		private readonly ILogger _logger;

		public RootLocationProvider(ILogger logger)
		{
			_logger = logger;
		}

		public string GetRootLocation(IEnumerable<INode> source, INode destination, TransferDirection direction)
		{
			try
			{
				INode localNode = direction == TransferDirection.Upload ? source?.FirstOrDefault() : destination;
				for (INode current = localNode; current != null; current = current.Parent)
				{
					if (current.IsDrive())
					{
						return current.AbsolutePath;
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Warning(ex, "Failed to find the root location of the transfer.");
			}

			return string.Empty;
		}
	}
}
