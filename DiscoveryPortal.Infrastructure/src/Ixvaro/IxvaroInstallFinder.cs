/*
 * Locates the local IXVARO installation and reads its version. Construction loads ixvaro50.ini
 * from the 32-bit system folder with this object as the settings container, and defers the install
 * check to a Lazy that runs once, on the first IsInstalled call. The install folder comes from the
 * IXVARO API with a Program Files fallback, and the version comes from the file version of a DLL
 * in the EDAnalyzer folder that matches the process bitness.
 */
namespace DiscoveryPortal.Infrastructure.Ixvaro;

using System;
using System.Diagnostics;
using VELMELIA.GenUtils.Configuration;
using VELMELIA.GenUtils.Encryption;
using VELMELIA.Logging;
using Common;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Api;

public sealed class IxvaroInstallFinder : IConfigurationSettingsContainer
{
    private const string IxvaroExecutable = "Ixvaro50.exe";
    private const string SystemIniPathSection = "Path";
    private const string VersionFileName = "Ixvaro.EdaIntegration.dll";
    /// <summary>
    /// The Lazy caches the result of the first installation check for the lifetime of the object,
    /// so later changes on disk are not seen.
    /// </summary>
    private static readonly FilePath ixvaroSystemIniPath = FilePath.FromSpecialFolder(Environment.SpecialFolder.SystemX86, "ixvaro50.ini");    private readonly Lazy<bool> isInstalledInitializer;
    private string install;    
    
    private IxvaroInstallFinder()
    {
        new FileConfigurationFactory()
            .CreateIniConfigurationProvider(ixvaroSystemIniPath.FullPath, encryptor: null, this)
            .Load();

        isInstalledInitializer = new Lazy<bool>(IsInstalledInternal);
    }
    
    [IniField(SystemIniPathSection, "")]
    private string Install
    {
        // Each read asks the API again; when it reports nothing, the default IXVARO50 folder under
        // the 32-bit Program Files is used.
        get
        {
            install = IxvaroApi.GetIxvaroInstalledPath();
            if (string.IsNullOrWhiteSpace(install))
            {
                install = DirectoryPath.Create(Environment.SpecialFolder.ProgramFilesX86, "IXVARO50").FullPath;
            }

            return install;
        }
    }

    public static IxvaroInstallFinder Create()
    {
        return new IxvaroInstallFinder();
    }

    public IxvaroVersion GetInstalledVersion()
    {
        if (!IsInstalled())
        {
            return null;
        }

        // Uses EDAnalyzer64 in a 64-bit process and EDAnalyzer otherwise; only the major and minor
        // file version parts are kept.
        var assemblyVersion = GetIxvaroDirectory().ToFile(VersionFileName).FileVersionInfo;
        return new IxvaroVersion {Major = assemblyVersion.FileMajorPart, Minor = assemblyVersion.FileMinorPart};
    }
    
    public bool IsInstalled()
    {
        return isInstalledInitializer.Value;
    }

    public void Save()
    {
    }
    
    private DirectoryPath GetIxvaroDirectory()
    {
        return Environment.Is64BitProcess
            ? DirectoryPath.Create(Install, "EDAnalyzer64")
            : DirectoryPath.Create(Install, "EDAnalyzer");
    }
    
    private bool IsInstalledInternal()
    {
        try
        {
            var installDirectory = new DirectoryPath(Install);
            Log.Info($"Checking for IXVARO installation in {installDirectory.FullPath}");
            // Installed means the executable exists directly in the install folder; any exception
            // during the check counts as not installed.
            return installDirectory.ToFile(IxvaroExecutable).Exists;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
