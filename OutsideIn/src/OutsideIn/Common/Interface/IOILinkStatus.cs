using System.IO;


namespace OutsideIn.Common.Interface
{
    /// <summary>
    /// Version and build details of the converter libraries.
    /// </summary>
    public interface IOITVersion
    {
        System.DateTime BuildDateTime { get; }
        int MajorVersion { get; }
        int MinorVersion { get; }
        int Revision { get; }
        string VersionString { get; }
        string ToShortVersionString();
        string ToString();
    }

   /// <summary>
   /// Readiness of the converter libraries; getProblem explains when isAvailable is false.
   /// </summary>
   public interface IOILinkStatus
   {
      bool isAvailable();    // Status of the availability of the OI libraries
      FileInfo getExecutable();  // Finds the oiNode
      string getProblem();         // Description of the problem if not available

        IOITVersion VersionInfo { get; set; }
   }
}
