/*
 * Event argument that carries one value of any type; the parameterless form carries default(T).
 */
using System;
using System.Diagnostics;

namespace IXVARO.Analytics.Common
{
	public class EventArgs<T>
		: EventArgs
	{
		[DebuggerStepThrough]
		public EventArgs()
			: this(value: default(T)) { }

		[DebuggerStepThrough]
		public EventArgs(T value)
		{
			Value = value;
		}

		public T Value { get; }
	}
}
