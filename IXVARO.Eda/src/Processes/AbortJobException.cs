using System;

namespace IXVARO.Eda.Processes
{
	/// <summary>
	///     Thrown when a job should be aborted.
	/// </summary>
	[Serializable]
	public class AbortJobException : Exception
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="AbortJobException" /> class.
		/// </summary>
		public AbortJobException()
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="AbortJobException" /> class.
		/// </summary>
		/// <param name="message"> The message. </param>
		public AbortJobException(string message)
			: base(message)
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="AbortJobException" /> class.
		/// </summary>
		/// <param name="message"> The message. </param>
		/// <param name="inner"> The inner. </param>
		public AbortJobException(string message, Exception inner)
			: base(message, inner)
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="AbortJobException" /> class.
		/// </summary>
		/// <param name="info"> The <see
		///     cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized
		///   object data about the exception being thrown.
		/// </param>
		/// <param name="context"> The <see
		///     cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual
		///   information about the source or destination.
		/// </param>
		protected AbortJobException(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
	}
}
