/*
 * Reads and writes rows of the ExportLocations table through the QueryExecutor passed in at
 * construction. Each row ties an export to a file name without extension and a completion flag.
 * GetExportLocationId looks a location up and creates it on a miss by calling AddExportLocation.
 * Both read methods map rows through ParseExportLocation.
 */
using System.Collections.Generic;
using System.Data.Common;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData.Exports;

namespace IXVARO.EdaRepository.CaseRepos.Operations;

internal sealed class ExportLocationRepository : IExportLocationRepository
{
    private readonly QueryExecutor Qex;

    internal ExportLocationRepository(QueryExecutor qex)
    {
        this.Qex = qex;
    }

    /// <summary>
    /// Inserts one row and returns its new key through OUTPUT Inserted.[ID], so no second query is
    /// needed; any Id already on newLocation is not used.
    /// </summary>
    public int AddExportLocation(ExportLocation newLocation)
    {
        return Qex.ReturnsScalar<int>()
            .WithText(@"
INSERT INTO [dbo].[ExportLocations] 
([ExportId], [FileNameWithoutExtension], [IsComplete])
OUTPUT Inserted.[ID] 
VALUES (@exportId, @fileNameWithoutExtension, @isComplete)
")
            .AddIntParameter("@exportId", newLocation.ExportId)
            .AddStringParameter("@fileNameWithoutExtension", newLocation.FileNameWithoutExtension)
            .AddBoolParameter("@isComplete", newLocation.IsComplete)
            .Execute();
    }

    /// <summary>
    /// Find-or-create: the scalar is read as int? so a missing row comes back as null rather than
    /// zero, and only then is a new location inserted for this export and file name.
    /// </summary>
    public int GetExportLocationId(Export export, string fileNameWithoutExtension)
    {
        var locationId = Qex.ReturnsScalar<int?>()
            .WithText(@"
SELECT [Id]
FROM [dbo].[ExportLocations]
WHERE [ExportId] = @exportId AND [FileNameWithoutExtension] = @fileNameWithoutExtension
")
            .AddIntParameter("@exportId", export.ID)
            .AddStringParameter("@fileNameWithoutExtension", fileNameWithoutExtension)
            .Execute();

        if (locationId.HasValue)
            return locationId.Value;

        // The new location is created without setting IsComplete, so it takes whatever default the
        // property has.
        return AddExportLocation(new ExportLocation
        {
            ExportId = export.ID,
            FileNameWithoutExtension = fileNameWithoutExtension,
        });
    }

    public ICollection<ExportLocation> GetLocationsForExport(int exportId)
    {
        return Qex.ReturnsCollection(ParseExportLocation)
            .WithText(
                @"
SELECT [Id], [ExportId], [FileNameWithoutExtension], [IsComplete]
FROM [dbo].[ExportLocations]
WHERE [ExportId] = @exportId
")
            .AddIntParameter("@exportId", exportId)
            .Execute();
    }

    public ICollection<ExportLocation> GetPendingLocations(int exportId)
    {
        return Qex.ReturnsCollection(ParseExportLocation)
            .WithText(
                @"
SELECT [Id], [ExportId], [FileNameWithoutExtension], [IsComplete]
FROM [dbo].[ExportLocations]
WHERE [ExportId] = @exportId AND [IsComplete] = 0
")
            .AddIntParameter("@exportId", exportId)
            .Execute();
    }

    /// <summary>
    /// Sets IsComplete to 0 on each location of the export that still has at least one ExportItems
    /// row with IsExported = 0; locations whose items are all exported are left unchanged.
    /// ExportItems is read without locks and under the long timeout.
    /// </summary>
    public int LocationSyncIsComplete(int exportId)
    {
        return Qex.ReturnsNothing()
            .WithText(@"
UPDATE [dbo].[ExportLocations] 
SET [IsComplete] = 0 
WHERE ID IN (
    SELECT DISTINCT(ExportLocationId) 
    FROM [dbo].[ExportItems] WITH (NOLOCK) 
    WHERE [IsExported] = 0 AND [ExportId] = @exportId 
)
")
            .WithTimeout(EdaCaseRepository.LongCommandTimeout)
            .AddIntParameter("@exportId", exportId)
            .Execute();
    }

    public int SetLocationIsComplete(int locationId, bool isComplete)
    {
        return Qex.ReturnsNothing()
            .WithText("UPDATE [dbo].[ExportLocations] SET [IsComplete] = @state WHERE [Id] = @id")
            .AddIntParameter("@id", locationId)
            .AddBoolParameter("@state", isComplete)
            .Execute();
    }

    private static ExportLocation ParseExportLocation(DbDataReader r)
    {
        return new ExportLocation
        {
            Id = r.GetInt32("Id"),
            ExportId = r.GetInt32("ExportId"),
            FileNameWithoutExtension = r.GetString("FileNameWithoutExtension"),
            IsComplete = r.GetBoolean("IsComplete"),
        };
    }
}
