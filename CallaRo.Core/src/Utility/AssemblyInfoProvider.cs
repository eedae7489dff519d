using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using CallaRo.Core.Interfaces.Utility;

namespace CallaRo.Core.Utility;

internal abstract class AssemblyInfoProvider : IAssemblyInfoProvider
{
    /// <summary>
    /// This lazy can be set in the field initialiser because its factory is static; the other two
    /// use instance methods, so they are built in the constructor.
    /// </summary>
    private readonly Lazy<string> _clientName = new(GetClientNameSafely, LazyThreadSafetyMode.ExecutionAndPublication);
    private readonly Lazy<string> _providerAssemblyName;
    private readonly Lazy<Version> _version;

    protected AssemblyInfoProvider()
    {
        _version = new Lazy<Version>(GetVersionSafely, LazyThreadSafetyMode.ExecutionAndPublication);
        _providerAssemblyName = new Lazy<string>(GetProviderAssemblyName, LazyThreadSafetyMode.ExecutionAndPublication);
    }

    public string ProviderAssemblyName => _providerAssemblyName.Value;

    public Version Version => _version.Value;

    public string ClientName => _clientName.Value;

    private static string GetClientNameSafely()
    {
        return HandleError(
            GetClientName,
            () => string.Empty);
    }

    private static string GetClientName()
    {
        Assembly entryAssembly = Assembly.GetEntryAssembly();
        if (entryAssembly == null)
        {
            return string.Empty;
        }

        return entryAssembly.GetName().Name;
    }

    private Version GetVersionSafely()
    {
        return HandleError(GetVersion, () => new Version(0, 0, 0, 0));
    }

    private Version GetVersion()
    {
        // GetType() is the concrete subclass, so the version comes from that subclass's assembly;
        // Location can be empty, for example for assemblies loaded from memory.
        string path = GetType().Assembly.Location;
        if (string.IsNullOrEmpty(path))
        {
            return new Version(0, 0, 0, 0);
        }

        string productVersion = FileVersionInfo.GetVersionInfo(path).FileVersion;
        // The Version constructor throws if FileVersion is null or not in
        // major.minor[.build[.revision]] form, and GetVersionSafely then returns 0.0.0.0.
        return new Version(productVersion);
    }

    private string GetProviderAssemblyName()
    {
        return HandleError(
            () =>
            {
                AssemblyName assemblyName = GetAssemblyName();

                return assemblyName.Name;
            },
            () => string.Empty);
    }

    /// <summary>
    /// Any exception from func is replaced by the fallback value, but an exception thrown by the
    /// fallback itself propagates.
    /// </summary>
    private static T HandleError<T>(Func<T> func, Func<T> getFallbackValue)
    {
        try
        {
            return func.Invoke();
        }
        catch (Exception)
        {
            return getFallbackValue.Invoke();
        }
    }

    protected abstract AssemblyName GetAssemblyName();
}
