using System;
using System.Collections.Generic;
using System.Linq;
using Relativity.Services.Objects;
using Relativity.Services.Objects.DataContracts;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;
using VELMELIA.RelativityApi.Common;
using VELMELIA.RelativityOneApi.Fields;

namespace VELMELIA.RelativityOneApi.Import
{
    /// <summary>
    /// The RelativityOne form of ImportApi: creates import jobs and lists workspaces and fields
    /// through the Object Manager.
    /// </summary>
    public class ImportApiRelOne : RelOneApiBase
    {
        /// <summary>
        /// These are the object type ids for the two queries below: workspaces are queried as type
        /// 8 and fields as type 14.
        /// </summary>
        private const int WorkspaceArtifactTypeId = 8;
        private const int FieldArtifactTypeId = 14;

        public ImportApiRelOne(RelOneAuthInfo authInfo) : base(authInfo)
        {
        }

        public ImportJobRelativityOne CreateImportJob()
        {
            // Each call gives a new, unconfigured job bound to this instance.
            return new ImportJobRelativityOne(this);
        }

        /// <summary>
        /// This lets the job class reach the base class's import service call.
        /// </summary>
        internal System.Threading.Tasks.Task<T> CallImportService<T>(System.Net.Http.HttpMethod method, string route, object body = null)
        {
            return ImportServiceAsync<T>(method, route, body);
        }

        public IEnumerable<WorkspaceInfo> Workspaces()
        {
            try
            {
                var request = new QueryRequest
                {
                    ObjectType = new ObjectTypeRef { ArtifactTypeID = WorkspaceArtifactTypeId },
                    Fields = new List<FieldRef> { new FieldRef { Name = "Name" } }
                };
                using var objectManager = ServiceFactory.CreateProxy<IObjectManager>();
                // Start 1 with length int.MaxValue asks for every row in one page. Values[0] is
                // Name, the only field requested.
                return objectManager.QuerySlimAsync(-1, request, 1, int.MaxValue).RunSync().Objects
                    .Select(o => new WorkspaceInfo { ArtifactId = o.ArtifactID, Name = o.Values[0]?.ToString() }).ToList();
            }
            catch (Exception ex)
            {
                Log.Error("Error getting RelativityOne workspaces: " + ex.ToLogMessage());
                // The error is logged here, then rethrown wrapped with the cause as the inner
                // exception.
                throw new RelativityApiException("Error getting RelativityOne workspaces", ex);
            }
        }

        /// <summary>
        /// The fields of the given object type (10, documents, by default) with their identifier flag.
        /// </summary>
        public IEnumerable<RelOneField> WorkspaceFields(int workspaceArtifactId, int artifactTypeId = 10)
        {
            try
            {
                // The condition keeps only fields of the given object type, with artifactTypeId
                // written into it as a number.
                var request = new QueryRequest
                {
                    ObjectType = new ObjectTypeRef { ArtifactTypeID = FieldArtifactTypeId },
                    Condition = $"'Object Type Artifact Type ID' == {artifactTypeId}",
                    Fields = new List<FieldRef> { new FieldRef { Name = "Name" }, new FieldRef { Name = "Is Identifier" } }
                };
                using var objectManager = ServiceFactory.CreateProxy<IObjectManager>();
                // Values follow the Fields order: [0] is Name and [1] is Is Identifier. A null or
                // non-bool flag counts as false.
                return objectManager.QuerySlimAsync(workspaceArtifactId, request, 1, int.MaxValue).RunSync().Objects
                    .Select(o => new RelOneField { FieldArtifactId = o.ArtifactID, FieldName = o.Values[0]?.ToString(), IsIdentifier = o.Values[1] as bool? ?? false }).ToList();
            }
            catch (Exception ex)
            {
                Log.Error("Error getting RelativityOne workspace fields: " + ex.ToLogMessage());
                throw new RelativityApiException("Error getting RelativityOne workspace fields", ex);
            }
        }
    }
}
