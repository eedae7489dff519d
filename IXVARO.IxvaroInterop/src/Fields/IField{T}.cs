namespace IXVARO.IxvaroInterop.Fields
{
	/// <summary>
	/// Represents a generic field
	/// </summary>
	public interface IField<T> : IField
	{
		/// <summary>
		/// Hides the untyped Value with a typed one; both describe the same value.
		/// </summary>
		new T Value { get; set; }
	}
}
