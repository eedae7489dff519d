namespace IXVARO.IxvaroInterop.Fields
{
	/// <summary>
	/// Intended for internal library use
	/// </summary>
	internal interface IFieldInternal : IField
	{
		/// <summary>
		/// Tracks whether or not the field value has changed since the last save.
		/// </summary>
		bool IsModified { get; set; }
	}
}
