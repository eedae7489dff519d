/*
 * Builds case paths of the form caseHome/$EDA/$ followed by a CaseDirectories value's name, and
 * can create them one at a time or for every value of that enum.
 */
namespace IXVARO.Eda.Models
{
	using System;
	using System.IO;

	public static class EdaCaseInfo
	{
		public static string GetCaseDirectory(string caseHome, CaseDirectories dir)
		{
			return Path.Combine( caseHome, "$EDA", "$" + dir.ToString() );
		}

		public static string GetCaseDirectory(string caseHome, CaseDirectories dir, bool createIfNeeded)
		{
			string path = GetCaseDirectory( caseHome, dir );

			if (createIfNeeded && !Directory.Exists( path ))
			{
				Directory.CreateDirectory( path );
			}

			return path;
		}

		public static void VerifyCaseDirectories(string caseHome)
		{
			foreach (CaseDirectories dir in Enum.GetValues( typeof( CaseDirectories ) ))
			{
				GetCaseDirectory( caseHome, dir, true );
			}
		}
	}
}
