/*
 * Exception deriving directly from Exception whose only public constructor takes its text from the
 * Exceptions resource for licenses in use.
 */
using System;
using System.Runtime.Serialization;
using IXVARO.Licensing.Common.Strings;

namespace IXVARO.Licensing
{
	[Serializable]
	public class CannotDeactivateException : Exception
	{
		public CannotDeactivateException() : base(Exceptions.LicensesInUseWhenDeactivatingException) { }

		protected CannotDeactivateException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }
	}
}
