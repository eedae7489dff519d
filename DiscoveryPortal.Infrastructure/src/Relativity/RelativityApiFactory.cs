/*
 * Builds Relativity API clients from login credentials returned by a delegate, which is called
 * each time an auth object is needed rather than once at construction. Import and export clients
 * are created on first request and then reused. A folder manager client is created anew on every
 * call.
 */
using System;
using DiscoveryPortal.Domain.Relativity;
using VELMELIA.RelativityApi.Authorizaion;
using VELMELIA.RelativityApi.Export;
using VELMELIA.RelativityApi.Folders;
using VELMELIA.RelativityApi.Import;

namespace DiscoveryPortal.Infrastructure.Relativity;

internal sealed class RelativityApiFactory
{
    private readonly GetRelativityCredentials getRelativityCredentials;
    private readonly Lazy<ImportApi> importApi;
    private readonly Lazy<ExportApi> exportApi;

    public RelativityApiFactory(GetRelativityCredentials getRelativityCredentials)
    {
        this.getRelativityCredentials = getRelativityCredentials;
        // Lazy<T> in its default mode builds a single instance even under concurrent first access,
        // so the credentials read at that moment stay with the client for the factory's lifetime.
        importApi = new Lazy<ImportApi>(() => new ImportApi(GetRelAuthInfo()));
        exportApi = new Lazy<ExportApi>(() => new ExportApi(GetRelAuthInfo()));
    }

    public static AuthApi GetAuthApi(RelativityLoginCredentials relativityLoginCredentials)
    {
        return new AuthApi(relativityLoginCredentials.ToRelAuthInfo());
    }

    public FolderManagerApi GetFolderManagerApi()
    {
        return new FolderManagerApi(GetRelAuthInfo());
    }

    public ImportApi GetImportApi()
    {
        return importApi.Value;
    }

    public ExportApi GetExportApi()
    {
        return exportApi.Value;
    }

    private RelAuthInfo GetRelAuthInfo()
    {
        return getRelativityCredentials().ToRelAuthInfo();
    }

    public delegate RelativityLoginCredentials GetRelativityCredentials();
}
