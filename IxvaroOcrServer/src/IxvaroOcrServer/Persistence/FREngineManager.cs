/*
 * Loads the FREngine.dll native library at run time, binds three of its exports to delegates, and
 * creates or tears down a single engine COM object. LoadFREngine gets the DLL folder and serial
 * from FREngineConfig, then calls GetEngineObjectEx with either a demo password or the developer
 * serial and activation file. On any failure it drops the engine, frees the library and rethrows.
 * Dispose should run once no engine objects are still referenced: it forces collection,
 * deinitializes the engine and frees the library only when the DLL reports it can unload.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;

using IxvaroOcrServer.Extentions;

namespace IxvaroOcrServer.Persistence {

	public class FREngineManager {

        #region Internal Structures

        #region Unmanaged Functions
        /// <summary>
        /// Matches the native factory export: strings are passed as UTF-16, and the engine comes
        /// back through the ref parameter.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private delegate int GetEngineObjectEx(string devSN, string freDataDir, string freTempDir, bool isSharedCpuCoresMode, string openLicensePath, string OpenLicensePassword, ref FREngine.IEngine engine);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate int DeinitializeEngine();

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate int DllCanUnloadNow();

        [DllImport("kernel32.dll")]
		private static extern IntPtr LoadLibraryEx(string dllToLoad, IntPtr hFile, uint flags);

		[DllImport("kernel32.dll")]
		private static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

		[DllImport("kernel32.dll")]
		private static extern bool FreeLibrary(IntPtr hModule);

        #endregion Unmanaged Functions
        #endregion Internal Structures

        #region Class Members

		/// <summary>
		/// Module handle from LoadLibraryEx, set back to zero whenever the library is freed.
		/// </summary>
		private IntPtr dllHandle = IntPtr.Zero;
		public FREngine.IEngine engine = null;

		private GetEngineObjectEx getEngineObjectEx;
		private DeinitializeEngine deinitializeEngine;
		private DllCanUnloadNow dllCanUnloadNow;

		/// <summary>
		/// Makes LoadLibraryEx look for FREngine.dll's own dependencies in the DLL's folder rather
		/// than the application's.
		/// </summary>
		const uint LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008;
		const string ACTIVATION_PASSWORD = "<ACTIVATION_PASSWORD>";
		const string DEVELOPER_SN = "<DEVELOPER_SN>";

		public string EnginePath = null;
		public string ActivationFile = null;
		public bool EnableLogging = false;
		public bool EnableSharedCpuCores = false;

        #endregion Class Members

        #region Public Methods

        public bool LoadFREngine(string abbyyEnginePath, string demoPassword = "")
        {
            string EnginePath = Path.Combine(FREngineConfig.GetDllFolder(abbyyEnginePath), "FREngine.dll");

            string sDevSN = FREngineConfig.GetDeveloperSN();

            // A second call while an engine exists returns true without loading anything.
            if (engine != null)
            {
                return true;
            }

            dllHandle = LoadLibraryEx(EnginePath, IntPtr.Zero, LOAD_WITH_ALTERED_SEARCH_PATH);

            try
            {
                if (dllHandle == IntPtr.Zero)
                {
                    throw new Exception(@"Can't load " + EnginePath);
                }

                IntPtr GetEngineObjectExPtr = GetProcAddress(dllHandle, "GetEngineObjectEx");
                if (GetEngineObjectExPtr == IntPtr.Zero)
                {
                    throw new Exception("Can't find GetEngineObjectEx function");
                }

                IntPtr DeinitializeEnginePtr = GetProcAddress(dllHandle, "DeinitializeEngine");
                if (DeinitializeEnginePtr == IntPtr.Zero)
                {
                    throw new Exception("Can't find DeinitializeEngine function");
                }

                IntPtr DllCanUnloadNowPtr = GetProcAddress(dllHandle, "DllCanUnloadNow");
                if (DllCanUnloadNowPtr == IntPtr.Zero)
                {
                    throw new Exception("Can't find DllCanUnloadNow function");
                }

                getEngineObjectEx   = (GetEngineObjectEx)Marshal.GetDelegateForFunctionPointer(GetEngineObjectExPtr, typeof(GetEngineObjectEx));
                deinitializeEngine  = (DeinitializeEngine)Marshal.GetDelegateForFunctionPointer(DeinitializeEnginePtr, typeof(DeinitializeEngine));
                dllCanUnloadNow     = (DllCanUnloadNow)Marshal.GetDelegateForFunctionPointer(DllCanUnloadNowPtr, typeof(DllCanUnloadNow));

                //----- Create Instance -----
                int result;

                // A non-empty demo password takes the place of the serial, and no license file or
                // password is passed.
                if (demoPassword != "")
                {
                    result = getEngineObjectEx(demoPassword, "", "", EnableSharedCpuCores, "", "", ref engine);
                }
                else
                {
                    result = getEngineObjectEx(sDevSN, "", "", EnableSharedCpuCores, Global.AbbyyActivationFile, ACTIVATION_PASSWORD, ref engine);
                }

                // Create Engine Log File
                string abbyyLogFilePath = Path.Combine(Path.GetTempPath(), @"IxvaRo50\Log\Abbyy.log");
                // Any existing log is deleted first, so each load starts a new log.
                if (EnableLogging == true)
                {
                    if (ExtendedFile.Exists(abbyyLogFilePath))
                    {
                        ExtendedFile.Delete(abbyyLogFilePath, true);
                    }
                    engine.StartLogging(abbyyLogFilePath, true);
                }
                //---------------------------

                if (result == 0)
                {
                    return true;
                }

                // ThrowExceptionForHR throws only for failure codes; a nonzero success code falls
                // through and returns false.
                Marshal.ThrowExceptionForHR(result);
                return false;
            }
            catch (System.Exception)
            {
                // Few last fixes on loading error
                engine = null;
                // Collecting before FreeLibrary lets COM wrappers for the dropped engine be
                // finalized while the DLL is still mapped.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();

                FreeLibrary(dllHandle);
                dllHandle = IntPtr.Zero;

                deinitializeEngine = null;
                dllCanUnloadNow = null;

                // Return
                throw;
            }
        }

        public FREngine.IEngine Engine => engine;

		/// <summary>
		/// Two collect-and-finalize rounds release engine COM wrappers before DeinitializeEngine.
		/// DllCanUnloadNow returning 0 means no objects remain, and only then is the library freed.
		/// With no engine, nothing happens.
		/// </summary>
		public void Dispose() {
			if (engine != null) {
				engine = null;
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();

				deinitializeEngine();
				if (dllCanUnloadNow() == 0) {
					FreeLibrary(dllHandle);
					dllHandle = IntPtr.Zero;
				}
			}
		}

        #endregion Public Methods
    }
}
