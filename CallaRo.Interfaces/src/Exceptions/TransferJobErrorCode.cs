namespace CallaRo.Interfaces.Exceptions
{
	/// <summary>
	/// Why a single item of a transfer failed or was skipped.
	/// </summary>
	public enum TransferJobErrorCode
	{
		/// <summary>The transfer engine reported an error.</summary>
		TapiException,

		/// <summary>The transfer engine failed to transfer the file.</summary>
		TapiFileTransferFailed,

		/// <summary>The file already exists on the target path.</summary>
		FileAlreadyExistOnTargetPath,
	}
}
