/*
 * Assigns the fingerprints of a set of documents to clusters, then splits each cluster into
 * families, and stores both through the group repository. Document ids become fingerprint ids. An
 * array indexed by fingerprint id starts with each id as its own group, overlaid with earlier
 * stored cluster assignments. Similarity pairs then merge groups in parallel, relabelling every
 * member with the smallest group id. The resulting pairs are written in batches. Families are
 * built afterwards from the stored clusters, using a FamilyTree fed by fresh similarities combined
 * with existing family links.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using IXVARO.Analytics.Common.ExtensionMethods;
using ZalsaRen.Analytics.NearDuplicate.Families;
using ZalsaRen.Analytics.NearDuplicate.MinHash.Repositories;
using ZalsaRen.Analytics.NearDuplicate.Project.Database;
using IXVARO.Analytics.Common.DataStructures;

namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Processing
{
	public class MinHashGroupEngine : IMinHashGroupEngine
	{
		/// <summary>
		/// Size of each batch of ids sent to the repositories and of each bulk write.
		/// </summary>
		private const int BatchSize = 2000;
		private readonly IMinHashGroupRepository _groupRepository;
		private readonly ISimilarityRepository _similarityRepository;

		public MinHashGroupEngine(IMinHashGroupRepository groupRepository, ISimilarityRepository similarityRepository)
		{
			if(groupRepository == null)
				throw new ArgumentNullException("groupRepository");
			if(similarityRepository == null)
				throw new ArgumentNullException("similarityRepository");

			_groupRepository = groupRepository;
			_similarityRepository = similarityRepository;
		}


		public void GroupDocuments(string resultSetName, IEnumerable<string> docIdsToProcess, CancellationToken token = default(CancellationToken))
		{
			if(docIdsToProcess == null)
				throw new ArgumentNullException("docIdsToProcess");
			if(string.IsNullOrWhiteSpace(resultSetName))
				throw new ArgumentNullException("resultSetName");

			int resultSet = GetResultSetId(resultSetName);
			token.ThrowIfCancellationRequested();
			// The fingerprint ids are gathered into a set, which sizes and seeds the scratchpad in
			// GetGroupings.
			var fingerprintsToProcess = new BitArrayIntegerCollection(GetFingerprints(docIdsToProcess));
			token.ThrowIfCancellationRequested();

			GenerateClusters(token, fingerprintsToProcess, resultSet);

			// Families are derived from every cluster stored for the result set, not only from
			// clusters touched by this call.
			GenerateFamilies(token, resultSet);
		}

		private void GenerateClusters(CancellationToken token, BitArrayIntegerCollection fingerprintsToProcess, int resultSet)
		{
			// GetGroupings is an iterator, so loading and merging run only when the first batch is
			// requested.
			foreach(var batch in GetGroupings(fingerprintsToProcess, resultSet, token).Batch(BatchSize))
			{
				token.ThrowIfCancellationRequested();
				_groupRepository.BulkSetCluster(resultSet, batch);
			}
		}

		private void GenerateFamilies(CancellationToken token, int resultSet)
		{
			var ids = _groupRepository.GetClusterIds(resultSet);
			token.ThrowIfCancellationRequested();
			// Each family list has its master first, so every member, the master included, is
			// stored as a record of master, member and score.
			foreach(var batch in ids.SelectMany(c => GetFamilies(c, resultSet))
									.Select(f => new { master = f.First().Item1, f = f })
									.SelectMany(a => a.f.Select(member => new SimilarFingerprintRecord(a.master, member.Item1, member.Item2)))
									.Batch(BatchSize))
			{
				token.ThrowIfCancellationRequested();
				_groupRepository.BulkSetFamily(resultSet, batch);
			}
		}

		private IEnumerable<IList<Tuple<int, float>>> GetFamilies(int clusterId, int resultSet)
		{
			Func<byte, float> toFloat;
			IList<int> fingerprints = _groupRepository.GetFingerprintsForCluster(resultSet, clusterId);
			// A cluster with zero or one fingerprint skips the tree; a lone fingerprint becomes
			// its own master with score 1.
			if(fingerprints.Count <= 1)
				yield return fingerprints.Select(x => Tuple.Create(x, 1f)).ToList();
			else
			{
				var tree = BuildFamilyTree(resultSet, fingerprints);

				// Byte scores are read as percentages, so a score of 85 becomes 0.85.
				toFloat = score => score / 100f;

				foreach(var fam in tree.GetFamilies(0))
				{
					// The master is placed first so that GenerateFamilies can take it with
					// First(); its score is its similarity to itself.
					yield return new[] { fam.MasterDocument }.Concat(fam.Documents.Where(x => x != fam.MasterDocument))
									.Select(x => Tuple.Create(x, toFloat(fam.GetSimilarity(x, fam.MasterDocument)))).ToList();
				}
			}
		}

		private FamilyTree BuildFamilyTree(int resultSetId, IList<int> fingerprints)
		{
			var tree = new FamilyTree(new CachingResultSet(new MinHashResultSet(_groupRepository, resultSetId), 100000, 1000));
			foreach(var fingerprintId in fingerprints)
			{
				// Only relationships with both ends inside the cluster feed the tree, so families
				// never reach outside their cluster.
				foreach(var relationship in GetFingerprintRelationships(resultSetId, fingerprintId)
													.Where(r => fingerprints.Contains(r.BaseId) && fingerprints.Contains(r.SimilarId)))
				{
					tree.ApplyRelationship(relationship.BaseId, relationship.SimilarId, relationship.ByteScore);
				}
			}
			return tree;
		}

		private IEnumerable<SimilarFingerprintRecord> GetFingerprintRelationships(int resultSetId, int id)
		{

			// Keyed by similar id; duplicate similar ids from the repository would make
			// ToDictionary throw.
			Dictionary<int, SimilarFingerprintRecord> dic = _similarityRepository.GetSimilars(id).ToDictionary(x => x.SimilarId);

			foreach(SimilarFingerprintRecord fam in 
				GetFamilyRelationships(resultSetId, id))
			{
				SimilarFingerprintRecord sim;
				// A pair known from both the similarity repository and the stored family keeps the
				// higher score, so 70 and 82 give 82.
				if(dic.TryGetValue(fam.SimilarId, out sim))
					dic[fam.SimilarId] = new SimilarFingerprintRecord(sim.BaseId, sim.SimilarId, Math.Max(sim.Score, fam.Score));
				else
					dic.Add(fam.SimilarId, new SimilarFingerprintRecord(id, fam.SimilarId, fam.Score));
			}
			return dic.Values;
		}

		private IEnumerable<SimilarFingerprintRecord> GetFamilyRelationships(int resultSetId, int id)
		{
			Dictionary<int, FamilyMember> fingerprints = _groupRepository.GetFamilyForDocument(resultSetId, id).ToDictionary(x => x.FingerprintId);
			if(fingerprints.Count == 0)
				return Enumerable.Empty<SimilarFingerprintRecord>();

			// The document must be in its own family, and a non-master needs exactly one master,
			// or the lookup or Single throws.
			FamilyMember mem = fingerprints[id];
			if(mem.IsMaster)
			{
				// A master links to every other member of its family, each with that member's
				// stored score.
				return fingerprints.Values.Where(f => f.FingerprintId != id).Select(f => new SimilarFingerprintRecord(id, f.FingerprintId, f.Score));
			}
			else
			{
				FamilyMember master = fingerprints.Values.Single(x => x.IsMaster);
				// A non-master links only to its master, carrying its own stored score.
				return new[] { new SimilarFingerprintRecord(id, master.FingerprintId, fingerprints[id].Score) };
			}
		}

		private IEnumerable<KeyValuePair<int, int>> GetGroupings(ISet<int> fingerprintsToProcess, int resultSet, CancellationToken token)
		{
			int[] scratchpad = ConstructScratchpad(fingerprintsToProcess);
			LoadPreviousClusterAssignments(scratchpad, resultSet);
			var rwLock = new ReaderWriterLockSlim();

			MergeGroups(GetRelationships(fingerprintsToProcess), scratchpad, rwLock, token);

			token.ThrowIfCancellationRequested();
			// Negative entries are fingerprints neither being processed nor previously clustered,
			// so they are skipped; every other index yields a fingerprint and its group id.
			for(int i = 0; i < scratchpad.Length; i++)
			{
				if(scratchpad[i] >= 0)
					yield return new KeyValuePair<int, int>(i, scratchpad[i]);
			}
		}

		private void LoadPreviousClusterAssignments(int[] scratchpad, int resultSet)
		{
			IList<int> clusters = _groupRepository.GetClusterIds(resultSet);
			int scratchpadLength = scratchpad.Length;
			// The parallel query only reads the repository, while the writes happen in this
			// sequential loop. Stored fingerprints beyond the array are dropped. Clustered
			// fingerprints inside it that are not in the current set are pulled in with their
			// cluster id.
			foreach(var kv in clusters
						.AsParallel()
						.AsUnordered()
						.SelectMany(c => _groupRepository.GetFingerprintsForCluster(resultSet, c), (c, id) => new { c, id })
						.Where(a => a.id < scratchpadLength)
						.Select(a => new KeyValuePair<int, int>(a.id, a.c)))
			{
				// With ids {3, 7} and stored cluster 2 holding 3 and 5, entries 3 and 5 become 2.
				scratchpad[kv.Key] = kv.Value;
			}
		}

		private static int[] ConstructScratchpad(ISet<int> ids)
		{
			// Appending 0 keeps Max from throwing on an empty set, which then gives a one-element
			// array.
			int maxIndex = ids.Concat(new int[1]).Max();
			var scratchpad = new int[maxIndex + 1];
			for(int i = 0; i < scratchpad.Length; i++)
			{
				// int.MinValue marks an index that has no group.
				scratchpad[i] = int.MinValue;
			}

			foreach(var id in ids)
			{
				scratchpad[id] = id;
			}

			return scratchpad;
		}

		private IEnumerable<int[]> GetRelationships(ISet<int> fingerprintsToProcess)
		{
			// Keeping only similars above the key counts each pair once: key 4 with similars 2, 9
			// and 11 gives [9, 11, 4]. Rows with nothing above their key are dropped.
			return fingerprintsToProcess.Batch(BatchSize)
										.Select(b => new { batch = b, results = _similarityRepository.GetSimilars(b) })
										.SelectMany(a => a.results, (a, r) => new { sims = r.Value.Where(s => s.SimilarId > r.Key).Select(s => s.SimilarId).ToList(), r })
										.Where(a => a.sims.Count > 0)
										.Select(a => a.sims.Concat(new[] { a.r.Key }).ToArray());
		}

		private static void MergeGroups(IEnumerable<int[]> relationships, int[] scratchpad, ReaderWriterLockSlim @lock, CancellationToken token)
		{
			// Rows already inside one group are filtered out under the shared read lock, so most
			// rows never contend for the upgradeable lock.
			relationships.AsParallel().WithCancellation(token)
						 .Select(r => new { r, groupids = GetCurrentGroups(scratchpad, @lock, r) })
						 .Where(a => a.groupids.Count > 1)
						 .Select(a => a.r)
						 .ForAll(pair => DoMerge(pair, scratchpad, @lock));
		}

		private static List<int> GetCurrentGroups(int[] scratchpad, ReaderWriterLockSlim @lock, IEnumerable<int> idsToMerge)
		{
			//The lock allows only 1 thread to escalate a read lock to a write lock
			//Since GetCurrentGroups reads the current root and then we go try to escalate the lock for those root ids, it's critically important
			//that at any given instant the "plan" stands up to inspection. So we need to ensure that the scratchpad doesn't get changed between
			//the time we read the root and start going for the escalation
			@lock.EnterReadLock();
			List<int> groupids;
			try
			{
				groupids = (from id in idsToMerge where (id < scratchpad.Length) && scratchpad[id] >= 0 
						   select scratchpad[id])
					   		.ToList();
			}
			finally
			{
				@lock.ExitReadLock();
			}

			return (from x in groupids.Where(x => x >= 0) select x).Distinct().ToList();
		}

		private static void DoMerge(IList<int> idsToMerge, int[] scratchpad, ReaderWriterLockSlim @lock)
		{
			bool lockTaken = false;
			@lock.EnterUpgradeableReadLock();
			try
			{
				// Groups are read again because another merge may have relabelled them after
				// GetCurrentGroups ran.
				List<int> groupids = (from id in idsToMerge
											where id < scratchpad.Length && scratchpad[id] >= 0
											select scratchpad[id]).Distinct().ToList();
				if(groupids.Count <= 1)
					return;

				var idsToUpdate = new List<int>();
				// Every entry in any involved group is relabelled, not just the row's own ids, so
				// each group keeps a single label. For example, merging groups 4 and 9 turns all
				// 9s into 4.
				for(int i = 0; i < scratchpad.Length; i++)
				{
					int id = scratchpad[i];
					if(id >= 0 && groupids.Contains(id))
						idsToUpdate.Add(i);
				}
				int newGroupId = groupids.Min();

				@lock.EnterWriteLock();
				// The finally block uses lockTaken to exit the write lock only when it was
				// entered; on the early return it was not.
				lockTaken = true;
				
				foreach(int id in idsToUpdate)
				{
					scratchpad[id] = newGroupId;
				}
			}
			finally
			{
				//Need to exit locks in reverse order of enter
				if(lockTaken)
					@lock.ExitWriteLock();
				@lock.ExitUpgradeableReadLock();
			}
		}

		private int GetResultSetId(string resultSetName)
		{
			int resultSetId;

			// An existing result set is reused; otherwise a new one is created under this name.
			if(!_groupRepository.TryGetResultSetId(resultSetName, out resultSetId))
			{
				resultSetId = _groupRepository.CreateResultSet(resultSetName);
			}
			return resultSetId;
		}

		private IEnumerable<int> GetFingerprints(IEnumerable<string> docIds)
		{
			// Batches are queried in parallel without keeping order, which is harmless because the
			// results are gathered into a set.
			return from x in docIds.Batch(BatchSize).AsParallel()
				   select new { batch = x, results = _groupRepository.GetFingerprintIdsForDocuments(x) } into code_block
				   from r in code_block.results
				   select r.Value;
		}
	}
}
