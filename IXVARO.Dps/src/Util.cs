using System;
using System.IO;
using System.Reflection;

namespace IXVARO.Dps
{
    public static class Util
    {
        public static string AssemblyPath { get; }
        static Util()
        {
            AssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static void SetDtSearchEnginePath()
        {
            SetDtSearchEnginePath(AssemblyPath);
        }

        public static void SetDtSearchEnginePath(string directory)
        {
            string searchEnginePathX64 = Path.Combine(directory, "dtengine64.dll");
            string searchEnginePathX86 = Path.Combine(directory, "dten600.dll");

            if (Environment.Is64BitProcess && File.Exists(searchEnginePathX64))
            {
                dtSearch.Engine.Server.SetEnginePath(searchEnginePathX64);
            }
            else
            {
                dtSearch.Engine.Server.SetEnginePath(searchEnginePathX86);
            }
        }

        /// <summary>
        /// We need to use the Assembly Resource file named IXVARO.Dps.Properties.Aspose.Total.NET.lic to read the Stream of the Licence file because, the product build script will remove the .lic so that the product will not comes with it. 
        /// </summary>
        public static Stream GetAsposeLicenseStream()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("IXVARO.Dps.Properties.Aspose.Total.NET.lic");
        }
    }
}
