/*
 * Verifier contracts that check a file by name and optional buffer. The second form covers several
 * categories and reports the category and type id it verified.
 */
using System.Collections.Generic;

namespace IXVARO.FileIdentification.Verifiers
{
	public interface IFileTypeVerifier
	{
		FileCategory AssociatedCategory { get; }
		bool Verify(string fileName, byte[] buffer = null);
	}

	internal interface IFileTypeVerifier2
	{
		ICollection<FileCategory> AssociatedCategories { get; }
		FileCategory VerifiedCategory { get; }
		int VerifiedFileType { get; }
		bool Verify(string fileName, byte[] buffer = null);
	}
}
