// Stand-in for the bulk import client's entry point (kCura.Relativity.ImportAPI.ImportAPI): signs
// in to the platform's web API when created (a refused sign-in throws), lists what the platform
// holds, and creates bulk import jobs bound to the same address and credentials.
using System;
using System.Collections.Generic;
using kCura.Relativity.DataReaderClient;
using kCura.Relativity.ImportAPI.Wire;
using Relativity.Services.ServiceProxy;

namespace kCura.Relativity.ImportAPI
{
	public class ImportAPI
	{
		private readonly ServiceFactory _factory;

		public ImportAPI(string userName, string password, string webServiceURL)
		{
			_factory = new ServiceFactory(new ServiceFactorySettings(new Uri(webServiceURL), new UsernamePasswordCredentials(userName, password)));
			using (var api = _factory.CreateProxy<IImportWebApi>())
			{
				api.LoginAsync().GetAwaiter().GetResult();
			}
		}

		public IEnumerable<Data.Workspace> Workspaces()
		{
			using (var api = _factory.CreateProxy<IImportWebApi>())
			{
				return api.WorkspacesAsync().GetAwaiter().GetResult();
			}
		}

		public IEnumerable<Data.Field> GetWorkspaceFields(int workspaceArtifactID, int artifactTypeID)
		{
			using (var api = _factory.CreateProxy<IImportWebApi>())
			{
				return api.GetWorkspaceFieldsAsync(workspaceArtifactID, artifactTypeID).GetAwaiter().GetResult();
			}
		}

		public IEnumerable<Data.ArtifactType> GetUploadableArtifactTypes(int workspaceArtifactID)
		{
			using (var api = _factory.CreateProxy<IImportWebApi>())
			{
				return api.GetUploadableArtifactTypesAsync(workspaceArtifactID).GetAwaiter().GetResult();
			}
		}

		public ImportBulkArtifactJob NewNativeDocumentImportJob()
		{
			return new ImportBulkArtifactJob(_factory);
		}

		public ImageImportBulkArtifactJob NewImageImportJob()
		{
			return new ImageImportBulkArtifactJob(_factory);
		}
	}
}
