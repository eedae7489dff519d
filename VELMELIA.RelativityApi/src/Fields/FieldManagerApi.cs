/*
 * Reads field metadata from the field manager service and uses it to refresh a Field's identifier
 * flag. The constructor creates one proxy through the base class's ServiceFactory and keeps it for
 * the object's lifetime. Each read blocks on the async call with RunSync. Dispose releases that
 * proxy.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;
using VELMELIA.RelativityApi.Authorizaion;
using VELMELIA.RelativityApi.Common;
using Relativity.Services.Interfaces.Field;
using Relativity.Services.Interfaces.Field.Models;

namespace VELMELIA.RelativityApi.Fields;
internal class FieldManagerApi : ServiceApiBase, IDisposable
{
    private readonly IFieldManager _fieldManager;

    public FieldManagerApi(RelAuthInfo authInfo) : base(authInfo)
    {
        _fieldManager = ServiceFactory.CreateProxy<IFieldManager>();
    }

    private bool _disposedValue;

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    internal FieldResponse FieldMetadata(int workspaceArtifactId, int fieldArtifactId)
    {
        try
        {
            // Any failure is logged and rethrown as RelativityApiException with the original as
            // the inner exception, so callers catch one type.
            return _fieldManager.ReadAsync(workspaceArtifactId, fieldArtifactId).RunSync();
        }
        catch (Exception ex)
        {
            var msg = "Error retrieving field metadata";
            Log.Error($"{msg} : {ex.ToLogMessage()}");
            throw new RelativityApiException(msg, ex);
        }
    }

    internal void UpdateFieldMetadata(int workspaceArtifactId, Field field)
    {
        if (field == null)
        {
            throw new RelativityApiException("Field cannot be NULL");
        }
        // If the read throws, the exception leaves this method before the assignment, so the field
        // keeps its old IsIdentifier value.
        var isIdentifierFromRelativity = FieldMetadata(workspaceArtifactId, field.FieldArtifactId);
        field.IsIdentifier = isIdentifierFromRelativity.IsIdentifier;
    }

    protected virtual void Dispose(bool disposing)
    {
        // _disposedValue makes a second Dispose call do nothing instead of disposing the proxy
        // again.
        if (!_disposedValue)
        {
            if (disposing)
            {
                _fieldManager?.Dispose();
            }
            _disposedValue = true;
        }
    }

}
