using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Exceptions;
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Relativity.TransferApi.Core.Interfaces.Utility
{
	internal interface IFailureClassifier
	{
		/// <summary>
		/// Returns null when an exception fits no category.
		/// </summary>
		FailureCategory? GetFailureCategory(Exception exception);
	}
}
