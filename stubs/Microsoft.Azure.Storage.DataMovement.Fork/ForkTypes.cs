// Stand-in for types that the vendor's modified DataMovement library adds to the public 2.0.4 package.
using System.Threading.Tasks;

namespace Microsoft.Azure.Storage.DataMovement
{
	/// <summary>Checks a transfer destination before its data is written; a failure fails that file.</summary>
	public delegate Task ValidatePathCallbackAsync(object destination);

	/// <summary>How a transferred file was written at its destination.</summary>
	public enum TransferItemStatus
	{
		Copied,
		Overwritten
	}

	/// <summary>Receives the log messages of a transfer.</summary>
	public interface IDataMovementLogger
	{
		void Log(LogLevel level, string message);
	}
}
