/*
 * Wraps the kCura Relativity Import API for native document loads. RelImportApi builds one client
 * from the inherited credentials on first read and then caches it. The query methods convert that
 * client's workspace, artifact type and field results into this library's own types.
 * CreateImportJob hands out ImportJob objects that reach back into the same cached client when
 * they are configured. Every failure from the client is logged and rethrown as
 * RelativityApiException, with the original exception kept as the inner exception.
 */
using VELMELIA.Logging;
using VELMELIA.RelativityApi.Authorizaion;
using VELMELIA.RelativityApi.Common;
using VELMELIA.RelativityApi.Fields;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VELMELIA.RelativityApi.Import
{
    public class FieldMapEntry
    {
        /// <summary>
        /// Copies only the two field names, reading them straight from the entry, so the argument
        /// must not be null.
        /// </summary>
        internal static FieldMapEntry FromRelFieldMapEntry(kCura.Relativity.DataReaderClient.JobReport.FieldMapEntry fieldMapEntry)
        {
            return new FieldMapEntry(fieldMapEntry.SourceField, fieldMapEntry.WorkspaceField);
        }

        public FieldMapEntry(string sourceField, string workspaceField)
        {
            SourceField = sourceField;
            WorkspaceField = workspaceField;
        }

        /// <summary>
        /// The setters are internal, so code outside this assembly sees a mapping as read-only once
        /// it is built.
        /// </summary>
        public string SourceField { get; internal set; }
        public string WorkspaceField { get; internal set; }
    }

    public class ImportApi : ApiBase
    {
        #region api props
        /// <summary>
        /// Creates the client lazily and caches it. The AuthInfo check runs on every read, before
        /// the cache is consulted, so a null AuthInfo also blocks a client that already exists. A
        /// failed construction leaves the cache null, so the next read tries again.
        /// </summary>
        internal kCura.Relativity.ImportAPI.ImportAPI RelImportApi
        {
            get
            {
                if (AuthInfo == null) { throw new RelativityApiException("Relativity AuthInfo not set"); }
                if (_importApi != null) { return _importApi; }

                try
                {
                    _importApi = new kCura.Relativity.ImportAPI.ImportAPI(Username, Password, WebApiUri);
                    return _importApi;
                }
                catch (Exception ex)
                {
                    Log.Critical("Error creating Relativity Import Api: " + ex.ToLogMessage());
                    throw new RelativityApiException("Error creating Relativity Import Api", ex);
                }
            }
        }
        #endregion

        #region fields
        private FieldManagerApi _fieldManagerApi;
        /// <summary>
        /// Filled on the first successful read of RelImportApi and reused for the life of this
        /// object, including by every ImportJob it creates.
        /// </summary>
        private kCura.Relativity.ImportAPI.ImportAPI _importApi;
        #endregion

        #region ctor and and methods
        public ImportApi(RelAuthInfo authInfo) : base(authInfo)
        {
            _fieldManagerApi = new FieldManagerApi(authInfo);
        }
        #endregion

        #region public methods
        /// <summary>
        /// The job only keeps a reference to this object; no client is created until
        /// ImportJob.ConfigureJob runs.
        /// </summary>
        public ImportJob CreateImportJob()
        {
            return new ImportJob(this);
        }

        public IEnumerable<ArtifactType> WorkspaceArtifactTypes(int workspaceArtifactId)
        {
            try
            {
                // ToList forces the conversion to run inside the try. Errors while mapping are
                // therefore logged and wrapped here, not raised later when the caller enumerates.
                return RelImportApi.GetUploadableArtifactTypes(workspaceArtifactId).Select((kCura.Relativity.ImportAPI.Data.ArtifactType artifactType) => ArtifactType.FromRelArtifactType(artifactType)).ToList();
            }
            catch (Exception ex)
            {
                Log.Error("Error getting Relativity workspace artifact types: " + ex.ToLogMessage());
                throw new RelativityApiException("Error getting Relativity workspace artifact types", ex);
            }
        }

        public IEnumerable<Field> WorkspaceFields(int workspaceArtifactId, int artifactTypeId = 10)
        {
            try
            {
                // The default artifact type id of 10 is passed to the client unchanged; pass
                // another id to list the fields of a different type.
                return RelImportApi.GetWorkspaceFields(workspaceArtifactId, artifactTypeId).Select((kCura.Relativity.ImportAPI.Data.Field relField) => Field.FromRelField(relField)).ToList();
            }
            catch (Exception ex)
            {
                Log.Error("Error getting Relativity workspace fields: " + ex.ToLogMessage());
                throw new RelativityApiException("Error getting Relativity workspace fields", ex);
            }
        }

        public IEnumerable<Workspace> Workspaces()
        {
            try
            {
                return RelImportApi.Workspaces().Select((kCura.Relativity.ImportAPI.Data.Workspace workspace) => Workspace.FromRelWorkspace(workspace)).ToList();
            }
            catch (Exception ex)
            {
                Log.Error("Error getting Relativity workspaces: " + ex.ToLogMessage());
                throw new RelativityApiException("Error getting Relativity workspaces", ex);
            }
        }
        #endregion
    }
}
