/*
 * Carries the fixed message "Product Key is already in use." with no inner exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace IXVARO.Licensing
{
	[Serializable]
	[ExcludeFromCodeCoverage]
	public class NoMoreActivationsException : LicensingCoreException
	{
		public NoMoreActivationsException()
		: base("Product Key is already in use.")
		{
			// Nothing to do.
		}
	}
}
