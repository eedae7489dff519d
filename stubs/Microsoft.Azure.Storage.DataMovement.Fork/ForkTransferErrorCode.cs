// Stand-in for the error codes of the vendor's modified DataMovement library, which renames and adds to the
// TransferErrorCode of the public 2.0.4 package. Each name is a constant of the public enum: a code the public
// library raises under another name has that code's value; a code it never raises has a value of its own
// outside the public range, so it matches nothing the library reports.
namespace Microsoft.Azure.Storage.DataMovement
{
	public static class ForkTransferErrorCode
	{
		private const int _FORK_ONLY = 1000;

		public const TransferErrorCode None = TransferErrorCode.None;
		public const TransferErrorCode OpenFileFailed = TransferErrorCode.OpenFileFailed;
		public const TransferErrorCode OperationCanceled = TransferErrorCode.OperationCanceled;
		public const TransferErrorCode LocalToLocalTransfersUnsupported = TransferErrorCode.LocalToLocalTransfersUnsupported;
		public const TransferErrorCode SameSourceAndDestination = TransferErrorCode.SameSourceAndDestination;
		public const TransferErrorCode MismatchCopyId = TransferErrorCode.MismatchCopyId;
		public const TransferErrorCode FailToAllocateMemory = TransferErrorCode.FailToAllocateMemory;
		public const TransferErrorCode TransferAlreadyExists = TransferErrorCode.TransferAlreadyExists;
		public const TransferErrorCode Unknown = TransferErrorCode.Unknown;

		// Raised by the public library under another name.
		public const TransferErrorCode TransferSkipped = TransferErrorCode.NotOverwriteExistingDestination;
		public const TransferErrorCode FailedToEnumerateSourceDirectory = TransferErrorCode.FailToEnumerateDirectory;
		public const TransferErrorCode FailedToValidateDestination = TransferErrorCode.FailToVadlidateDestination;
		public const TransferErrorCode DirectoryAlreadyExists = TransferErrorCode.FailedToCreateDirectory;
		public const TransferErrorCode TransferExceptionInAsyncOperations = TransferErrorCode.SubTransferFails;

		// Only the modified library raises these.
		public const TransferErrorCode FileNotFound = (TransferErrorCode)(_FORK_ONLY + 1);
		public const TransferErrorCode PathTooLong = (TransferErrorCode)(_FORK_ONLY + 2);
		public const TransferErrorCode OpenFileNotSupported = (TransferErrorCode)(_FORK_ONLY + 3);
		public const TransferErrorCode PathAccessDenied = (TransferErrorCode)(_FORK_ONLY + 4);
		public const TransferErrorCode DirectoryNotFound = (TransferErrorCode)(_FORK_ONLY + 5);
		public const TransferErrorCode FileInUse = (TransferErrorCode)(_FORK_ONLY + 6);
		public const TransferErrorCode RelativePathTooLong = (TransferErrorCode)(_FORK_ONLY + 7);
		public const TransferErrorCode InvalidPath = (TransferErrorCode)(_FORK_ONLY + 8);
		public const TransferErrorCode ContentChecksumMismatch = (TransferErrorCode)(_FORK_ONLY + 9);
		public const TransferErrorCode FileDirectoryNameConflict = (TransferErrorCode)(_FORK_ONLY + 10);
		public const TransferErrorCode GeneralIOFailure = (TransferErrorCode)(_FORK_ONLY + 11);
		public const TransferErrorCode GeneralFailure = (TransferErrorCode)(_FORK_ONLY + 12);
		public const TransferErrorCode PartNotFoundInList = (TransferErrorCode)(_FORK_ONLY + 13);
		public const TransferErrorCode BlockNotUploaded = (TransferErrorCode)(_FORK_ONLY + 14);
		public const TransferErrorCode FillSparseFileFailed = (TransferErrorCode)(_FORK_ONLY + 15);
		public const TransferErrorCode CreateSparseFileFailed = (TransferErrorCode)(_FORK_ONLY + 16);
		public const TransferErrorCode ConflictCheckFailed = (TransferErrorCode)(_FORK_ONLY + 17);
		public const TransferErrorCode UploadNotSupported = (TransferErrorCode)(_FORK_ONLY + 18);
		public const TransferErrorCode CopyNotSupported = (TransferErrorCode)(_FORK_ONLY + 19);
	}
}
