// Stand-in for the platform's Object Manager contract (Relativity.Services.Objects): queries of
// workspace objects by type and condition, full or slim (values by position of the asked fields).
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Relativity.Kepler.Services;
using Relativity.Services.Objects.DataContracts;

namespace Relativity.Services.Objects
{
	[WebService("Object Manager")]
	public interface IObjectManager : System.IDisposable
	{
		Task<QueryResult> QueryAsync(int workspaceID, QueryRequest request, int start, int length);

		Task<QueryResultSlim> QuerySlimAsync(int workspaceID, QueryRequest request, int start, int length);
	}

	public static class ObjectManagerExtensions
	{
		/// <summary>The cancellable form: a token already cancelled stops the call before it is sent.</summary>
		public static Task<QueryResultSlim> QuerySlimAsync(this IObjectManager manager, int workspaceID, QueryRequest request, int start, int length, CancellationToken cancel)
		{
			// The token is checked only before sending. The library's cancellable overload also
			// abandons a call that is already in flight.
			cancel.ThrowIfCancellationRequested();
			return manager.QuerySlimAsync(workspaceID, request, start, length);
		}
	}
}

namespace Relativity.Services.Objects.DataContracts
{
	public class ObjectTypeRef
	{
		public int ArtifactTypeID { get; set; }
		public string Name { get; set; }
	}

	public class FieldRef
	{
		public int ArtifactID { get; set; }
		public string Name { get; set; }
	}

	public class SampleParameters
	{
	}

	public class SearchProviderCondition
	{
	}

	public class QueryRequest
	{
		public ObjectTypeRef ObjectType { get; set; }
		public string Condition { get; set; }
		public string RowCondition { get; set; }
		public IEnumerable<FieldRef> Fields { get; set; }
		public bool IncludeIDWindow { get; set; }
		public FieldRef RelationalField { get; set; }
		public SampleParameters SampleParameters { get; set; }
		public SearchProviderCondition SearchProviderCondition { get; set; }
		public string QueryHint { get; set; }
		public bool IncludeNameInQueryResult { get; set; }
	}

	public class RelativityObjectSlim
	{
		public int ArtifactID { get; set; }
		public List<object> Values { get; set; } = new List<object>();
	}

	public class RelativityObject
	{
		public int ArtifactID { get; set; }
		public string Name { get; set; }
	}

	public class QueryResultSlim
	{
		public List<RelativityObjectSlim> Objects { get; set; } = new List<RelativityObjectSlim>();
		public int ResultCount { get; set; }
		public int TotalCount { get; set; }
		public int CurrentStartIndex { get; set; }
	}

	public class QueryResult
	{
		public List<RelativityObject> Objects { get; set; } = new List<RelativityObject>();
		public int ResultCount { get; set; }
		public int TotalCount { get; set; }
		public int CurrentStartIndex { get; set; }
	}
}
