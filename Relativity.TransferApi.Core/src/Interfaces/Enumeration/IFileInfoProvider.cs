using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Helpers;
using System;
using System.IO.Abstractions;

namespace Relativity.TransferApi.Core.Interfaces.Enumeration
{
	internal interface IFileInfoProvider
	{
		/// <summary>
		/// Returns the System.IO.Abstractions IFileInfo, so tests can substitute a fake file
		/// system.
		/// </summary>
		IFileInfo GetFileInfo(string path);
	}
}
