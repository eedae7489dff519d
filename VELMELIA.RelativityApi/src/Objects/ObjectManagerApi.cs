/*
 * Asks the Relativity Object Manager service, through a proxy from the inherited ServiceFactory,
 * for the single identifier field object of a named object type in a workspace. Only the Name
 * field is requested.
 */
using VELMELIA.RelativityApi.Authorizaion;
using VELMELIA.RelativityApi.Common;
using Relativity.Services.Objects;
using Relativity.Services.Objects.DataContracts;
using System.Collections.Generic;

namespace VELMELIA.RelativityApi.Objects
{
    public class ObjectManagerApi : ServiceApiBase
    {
        public ObjectManagerApi(RelAuthInfo authInfo)
            : base(authInfo)
        {

        }

        public RelativityObject QueryIdentifierRelativityObject(int workspaceArtifactId, string artifactTypeName)
        {
            // The proxy is disposed when the using block ends, including when the query throws.
            using (var objectManager = ServiceFactory.CreateProxy<IObjectManager>())
            {
                var queryRequest = new QueryRequest
                {
                    Condition = $"'Object Type' == '{artifactTypeName}' AND 'Is Identifier' == true",
                    Fields = new List<FieldRef> { new FieldRef() { Name = "Name" } },
                    ObjectType = new ObjectTypeRef() { ArtifactTypeID = 14 }
                };

                // Blocks the calling thread until the async query completes, requesting up to 10
                // results starting at index 1.
                var result = objectManager.QueryAsync(workspaceArtifactId, queryRequest, 1, 10).GetAwaiter().GetResult();

                // Exactly one match is required. With no match or with more than one, the method
                // throws InvalidOperationException rather than the library's
                // RelativityApiException.
                if (result.TotalCount != 1)
                {
                    throw new System.InvalidOperationException($"Failed to retrieve the identifier Relativity object for the '{artifactTypeName}' artifact type.");
                }

                return result.Objects[0];
            }
        }
    }
}
