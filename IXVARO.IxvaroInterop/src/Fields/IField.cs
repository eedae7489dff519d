namespace IXVARO.IxvaroInterop.Fields
{
	/// <summary>
	/// Represents a non-generic field
	/// </summary>
	public interface IField
	{
		/// <summary>
		/// Name identifies the field within a collection.
		/// </summary>
		string Name { get; }

		object Value { get; set; }
	}
}
