namespace VELMELIA.GenUtils.Sql
{
	/// <summary>
	/// Enum representing all versions of Sql Server databases known at this time
	/// </summary>
	public enum SqlServerVersion
	{
		/// <summary>
		/// Values are the database compatibility levels, so a level read from the server casts
		/// directly; 150 maps to SqlServer2019.
		/// </summary>
		Unknown = 0,
		SqlServer2000 = 80,
		SqlServer2005 = 90,
		SqlServer2008 = 100,
		SqlServer2012 = 110,
		SqlServer2014 = 120,
		SqlServer2016 = 130,
		SqlServer2017 = 140,
		SqlServer2019 = 150
	}
}
