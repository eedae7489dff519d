/*
 * Exception raised by Poison.TestForPoison when a crash marker file is met, carrying the matching
 * file name in PoisonFilename.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda.Util
{
	[Serializable]
	public class PoisonException : Exception
	{
		public string PoisonFilename { get; private set; }

		/// <summary>
		/// The parameterless constructor records an empty string as the file name and uses the
		/// default message.
		/// </summary>
		public PoisonException() : this(string.Empty) { }

		public PoisonException(string filename) : this("Designated poison file encountered.", filename) { }

		public PoisonException(string message, string filename, Exception inner) : base(message, inner) {
			PoisonFilename = filename;
		}

		public PoisonException(string message, string filename) : base(message) {
			PoisonFilename = filename;
		}

		protected PoisonException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
