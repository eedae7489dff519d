/*
 * Builds RelativityOne API clients from a configuration returned by a delegate, which is called
 * again each time an auth object is built. Import and folder manager clients use OAuth auth info
 * made from the client id, secret and login. Export uses the classic Relativity client, with
 * endpoints derived from the URL of the nested credentials. Import and export clients are built
 * once on first use, and folder managers are built per call.
 */
using System;
using DiscoveryPortal.Domain.RelativityOne;
using DiscoveryPortal.Infrastructure.Relativity;
using VELMELIA.RelativityApi.Authorizaion;
using VELMELIA.RelativityApi.Export;
using VELMELIA.RelativityOneApi.Authorization;
using VELMELIA.RelativityOneApi.Folders;
using VELMELIA.RelativityOneApi.Import;

namespace DiscoveryPortal.Infrastructure.RelativityOne;

internal sealed class RelativityOneApiFactory
{
    private readonly GetRelativityCredentials getRelativityCredentials;
    private readonly Lazy<ImportApiRelOne> importApi;
    private readonly Lazy<ExportApi> exportApi;
    public RelativityOneApiFactory(GetRelativityCredentials getRelativityCredentials)
    {
        this.getRelativityCredentials = getRelativityCredentials;
        importApi = new Lazy<ImportApiRelOne>(() => new ImportApiRelOne(GetRelOneAuthInfo()));
        exportApi = new Lazy<ExportApi>(() => new ExportApi(GetRelAuthInfo()));
    }

    /// <summary>
    /// Static and given the configuration directly, so it can authenticate without a factory
    /// instance or its delegate.
    /// </summary>
    public static RelOneAuthApi GetAuthApi(RelativityOneConfiguration relativityLoginCredentials)
    {
        return new RelOneAuthApi(RelativityExtensions.ToRelOneAuthInfo(relativityLoginCredentials));
    }

    public FolderManagerApiRelOne GetFolderManagerApi()
    {
        return new FolderManagerApiRelOne(GetRelOneAuthInfo());
    }

    public ImportApiRelOne GetImportApi()
    {
        return importApi.Value;
    }
    public ExportApi GetExportApi()
    {
        return exportApi.Value;
    }


    private RelOneAuthInfo GetRelOneAuthInfo()
    {
        return getRelativityCredentials().ToRelOneAuthInfo();
    }

    /// <summary>
    /// Uses only the nested Credentials, so the client id and secret play no part in export
    /// authentication.
    /// </summary>
    private VELMELIA.RelativityApi.Authorizaion.RelAuthInfo GetRelAuthInfo()
    {
        return getRelativityCredentials().Credentials.ToRelAuthInfo();
    }

    public delegate RelativityOneConfiguration GetRelativityCredentials();
}
