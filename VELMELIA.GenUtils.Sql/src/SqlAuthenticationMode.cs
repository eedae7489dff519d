namespace VELMELIA.GenUtils.Sql
{
	/// <summary>
	/// What is the authentication mode used for Sql Server databases when connecting
	/// </summary>
	public enum SqlAuthenticationMode
	{
		/// <summary>
		/// Not chosen yet; settings files store it as -1
		/// </summary>
		Undefined = -1,

		/// <summary>
		/// Sql authentication mode, ideally uses a strong password as well
		/// </summary>
		Sql = 0,

		/// <summary>
		/// Windows authentication, it utilizes the windows credential and does not require sql server credentials
		/// </summary>
		Windows = 1
	}
}
