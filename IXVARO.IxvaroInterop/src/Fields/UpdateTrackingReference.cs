namespace IXVARO.IxvaroInterop.Fields
{
	/// <summary>
	/// Simple holder class for storing modified state.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	internal class UpdateTrackingReference<T>
	{
		private T _value;

		public T Value
		{
			get
			{
				return _value;
			}
			// Any assignment marks the value as modified, even when the new value is the same as
			// the old one.
			set
			{
				_value = value;
				IsModified = true;
			}
		}

		public bool IsModified { get; internal set; }
	}
}
