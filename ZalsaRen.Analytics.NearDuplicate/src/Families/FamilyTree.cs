using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using ZalsaRen.Analytics.NearDuplicate.Clusters;
using ZalsaRen.Analytics.NearDuplicate.Controller.Grouping;
using ZalsaRen.Analytics.NearDuplicate.Grouping;

namespace ZalsaRen.Analytics.NearDuplicate.Families
{
    /// <summary>
    /// Represents a tree containing similarity relationships, with identity families forming the leaves, and their
    /// super-ancestors forming the roots.
    /// </summary>
    internal class FamilyTree
    {
        private readonly IResultSet _previousSet;
        private ClusterTree _tree = new ClusterTree();
        private SimilarityCache _scores = new SimilarityCache();

        /// <summary>
        /// Constructs a new <see cref="FamilyTree"/> instance.
        /// </summary>
        /// <param name="previousSet">The set of family relationship information about existing data, on top of which to group new data.</param>
        public FamilyTree(IResultSet previousSet)
        {
            if (previousSet == null)
            {
                throw new ArgumentNullException("previousSet");
            }

            _previousSet = previousSet;
        }

        /// <summary>
        /// Gets all documents included in this <see cref="FamilyTree"/>.
        /// </summary>
        public IEnumerable<int> Documents => _scores.Documents;

        #region Methods

        /// <summary>
        /// Applies a similarity relationship among two documents to this <see cref="FamilyTree"/>.
        /// </summary>
        /// <param name="doc1"></param>
        /// <param name="doc2"></param>
        /// <param name="score"></param>
        public void ApplyRelationship(int doc1, int doc2, byte score)
        {
            // Every relationship is added to both the tree and the cache, so families built from
            // tree nodes can look up their scores.
            _tree.ApplyRelationship(doc1, doc2, score);
            _scores.AddRelationship(doc1, doc2, score);
        }

        /// <summary>
        /// Retrieves families from this tree at the given threshold.
        /// </summary>
        /// <param name="threshold"></param>
        /// <returns></returns>
        public IEnumerable<Family> GetFamilies(byte threshold)
        {
            // The result is materialized with ToList so the parallel query runs once, not again on
            // each enumeration.
            return _tree.GetClusters(threshold)
                .AsParallel()
                .SelectMany(GetFamilies)
                .ToList();
        }

        [Conditional("DEBUG")]
        private void VerifyFamilies(IEnumerable<Family> families)
        {
            foreach (var family in families)
            {
                
            }
        }

        internal ClusterTreeNode[] GetFamilyClusters(byte threshold)
        {
            return _tree.GetClusters(threshold).ToArray();
        }

        /// <summary>
        /// Retrieves all of the valid families in a given <see cref="ClusterTreeNode"/>. A valid family is either
        /// lacking any precedent documents, or fits into one precedent document.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public IEnumerable<Family> GetFamilies(ClusterTreeNode node)
        {
            // -1 is passed as the master document, the same value used for every family built
            // without an earlier master.
            var entireFamily = new Family(_scores, node.AllDocuments, -1);

            if (IsValid(entireFamily))
            {
                return new[] { entireFamily };
            }

            // Documents of the node with no earlier family are dropped here, and duplicates
            // collapse through Distinct, so each earlier family appears once however many of its
            // documents the node holds.
            var precedents = node.AllDocuments
                .Select(doc => new { doc, ancestor = _previousSet.GetFamily(doc) })
                .Where(a => a.ancestor != null)
                .Select(a => a.ancestor)
                .Distinct()
                .ToList();

            // identical cut-and-paste from base result
            if (precedents.Any())
            {
                return GetFamilies(precedents, node);
            }

            // Only when the whole node is invalid and holds no earlier families is it broken up:
            // each child is resolved on its own and each document held directly by this node
            // starts as a singleton.
            return GetFamilies(
                node.Children,
                node.Documents.Select(x => new Family(_scores, new[] { x }, -1)));
        }

        [Conditional("DEBUG")]
        private void AssertAllPrecedentsArePreserved(IEnumerable<Family> result)
        {
            var resultList = result.ToList();

            foreach (var precedent in
                result.SelectMany(x => x.Documents)
                    .Select(doc => new { doc, previousFamily = _previousSet.GetFamily(doc) })
                    .Where(a => a.previousFamily != null)
                    .Select(a => a.previousFamily)
                    .Distinct()
                    .ToList())
            {
                // should be only one, but hold out for a miracle!
                var containFamilies = precedent.Select(doc => resultList.Single(x => x.Documents.Contains(doc))).Distinct().ToList();

            }
        }

        /// <summary>
        /// A family passes only if Family.IsValid holds and its documents come from at most one
        /// earlier family whose master document equals the family's mandatory master; a family with
        /// no earlier documents always passes.
        /// </summary>
        private bool IsValid(Family family)
        {
            if (!family.IsValid)
            {
                return false;
            }

            var precedents = family.Documents
                .Select(doc => new { doc, previousFamily = _previousSet.GetFamily(doc) })
                .Where(a => a.previousFamily != null)
                .Select(a => a.previousFamily)
                .Distinct()
                .ToList();

            if (!precedents.Any())
            {
                // no precedents
                return true;
            }

            if (precedents.Count > 1)
            {
                // precedent conflict
                return false;
            }

            // A mandatory master of -1, as given to new families, fails against any earlier master
            // that is not -1.
            if (family.MandatoryMasterDocument != precedents.Single().MasterDocument)
            {
                // master doc conflict
                return false;
            }

            return true;
        }

        private IEnumerable<Family> GetFamilies(List<IFamily> precedents, ClusterTreeNode node)
        {
            IEnumerable<Family> families
                = ConstructBaseFamilies(precedents);

            var newcomers = GetNewcomers(precedents, node.AllDocuments);

            if (!newcomers.Any())
            {
                return families;
            }

            // Each earlier family is kept whole with its own master document, and newcomer
            // singletons are only folded in where Family.CanMerge allows.
            return MergeFamilies(families.Concat(newcomers));
        }

        private IEnumerable<Family> ConstructBaseFamilies(IEnumerable<IFamily> precedents)
        {
            // Base families take the earlier family's documents and master, so earlier assignments
            // survive regrouping.
            return precedents.Select(p => new Family(_scores, p, p.MasterDocument));
        }

        private IEnumerable<Family> GetNewcomers(
           IEnumerable<IFamily> precedents,
          IEnumerable<int> allDocuments)
        {
            // Documents already placed in an earlier family are excluded, so only the rest become
            // singleton newcomers.
            var oldsters = new HashSet<int>(precedents.SelectMany(x => x));

            return allDocuments
                .Where(doc => !oldsters.Contains(doc))
                .Select(doc => new Family(_scores, new[] { doc }, -1));
        }

        private IEnumerable<Family> GetFamilies(
            IEnumerable<ClusterTreeNode> children,
            IEnumerable<Family> singletons)
        {
            var childNodes = children.ToArray();
            var singletonFamilies = singletons.ToArray();

            IEnumerable<Family> families = childNodes.AsParallel().SelectMany(GetFamilies);

            families = families.Concat(singletonFamilies);

            // With two pieces or fewer nothing is merged, so a parent family that failed as a
            // whole is not rebuilt from just two parts.
            if (childNodes.Length + singletonFamilies.Length > 2)
            {
                // can reduce families if there are more than two to merge
                families = MergeFamilies(families);
            }

            return families;
        }

        private static IEnumerable<Family> MergeFamilies(IEnumerable<Family> families)
        {
            var results = new HashSet<Family>();

            foreach (var family in families)
            {
                var workingFamily = family;

                Family match;

                // The merged family is checked again against the remaining results, because
                // joining can make it mergeable with a family it could not join before.
                while ((match = results.FirstOrDefault(x => Family.CanMerge(workingFamily, x))) != null)
                {
                    // The match is removed before joining so that no document ends up in two
                    // result families.
                    results.Remove(match);
                    workingFamily = Family.Join(workingFamily, match);
                }
                results.Add(workingFamily);
            }

            return results;
        }
        
        public void Remove(ClusterTreeNode cluster)
        {
            _tree.Remove(cluster);
        }

        public void Clear()
        {
            // Both the tree and the score cache are replaced, so relationships from before Clear
            // are no longer seen by either.
            _tree = new ClusterTree();
            _scores = new SimilarityCache();
        }

        #endregion
    }
}
