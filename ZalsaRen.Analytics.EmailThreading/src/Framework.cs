/*
 * Holds process-wide licensing state and settings as static members. An InitializeFramework
 * overload sets LicenseKey, and that must happen before AssertLicensed can pass. Without a key,
 * AssertLicensed falls back to an UnlicensedKey and throws if that key disallows processing. The
 * static constructor sets the default license server address and the SqlDatabase default required
 * version.
 */
using System;
using IXVARO.Analytics.Common.Database;
using ZalsaRen.Analytics.EmailThreading.Licensing;

namespace ZalsaRen.Analytics.EmailThreading
{
    public static class Framework
	{
		private static string _tempKey;
		
		public static IThreadingKey LicenseKey {get; private set;}
		
		public static string TempKey
		{
			get { return _tempKey; }
			set { _tempKey = value; }
		}
		
		public static string LicenseServerAddress { get; set; }
		
		static Framework()
		{
			LicenseServerAddress = "localhost";
			SqlDatabase.DefaultRequiredVersion = "10.0";
		}

		public static void InitializeFramework ()
		{
			string discarded;
			InitializeFramework(out discarded);
		}

		public static void InitializeFramework (out string tempKeyError)
		{
			LicenseKey = FindLicenseKey(out tempKeyError);
		}

		/// <summary>
		/// Accepts only the hash of the calling assembly's full name. Any other value clears
		/// LicenseKey before throwing.
		/// </summary>
		internal static void InitializeFramework (int argument)
		{
			if (argument != System.Reflection.Assembly.GetCallingAssembly().FullName.GetHashCode())
			{
				LicenseKey = null;
				throw new ArgumentException("Argument is invalid", "argument");
			}
			else
			{
				LicenseKey = new EdaKey();
			}
		}

		/// <summary>
		/// error is always null here, and the returned key is always a new EdaKey.
		/// </summary>
		private static IThreadingKey FindLicenseKey(out string error)
		{
			error = null;
			return new EdaKey();
		}

		internal static void AssertLicensed(object caller)
		{
			IThreadingKey key = LicenseKey ?? new UnlicensedKey();

			if (!key.IsProcessingAllowed)
			{
				throw new System.ComponentModel.LicenseException(caller.GetType(), caller, "Framework is not licensed");
			}
		}
	}
}
