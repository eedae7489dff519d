namespace Relativity.TransferApi.Interfaces.Utility.Adapters
{
	/// <summary>
	/// Converts <see cref="object"/> to int representation of hash code.
	/// </summary>
	internal interface IAuthenticationTokenHashConverter
	{
		/// <summary>
		/// Produces an int hash code from the given input object.
		/// </summary>
		int Convert(object input);
	}
}
