using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZalsaRen.Analytics.NearDuplicate.Clusters;

namespace ZalsaRen.Analytics.NearDuplicate.Grouping
{
	/// <summary>
	/// Tree built to represent clusters of related documents by relationship score
	/// </summary>
	internal class ClusterTree
	{
		/// <summary>
		/// The root node of the tree, representing the virtual ancestor of all docs that hasn't been added to the tree.
		/// </summary>
		public ClusterTreeNode Root { get; private set; }

		/// <summary>
		/// Maps each doc to the node that currently holds it; docs missing from it are treated as
		/// living in Root.
		/// </summary>
		private Dictionary<int, ClusterTreeNode> _lookup;

		/// <summary>
		/// Initializes a new instance of <see cref="ClusterTree"/>
		/// </summary>
		public ClusterTree()
		{
			// Root has score 0, so any positive score is stronger than the implicit relationship
			// every unplaced doc has through it.
			Root = new ClusterTreeNode(0);
			_lookup = new Dictionary<int, ClusterTreeNode>();
		}

		/// <summary>
		/// Applies a relationship score between two documents in the tree
		/// </summary>
		/// <param name="doc1"></param>
		/// <param name="doc2"></param>
		/// <param name="score"></param>
		public void ApplyRelationship(int doc1, int doc2, byte score)
		{
			ClusterTreeNode node1 = NodeForDoc(doc1);
			ClusterTreeNode node2 = NodeForDoc(doc2);
			// Both docs may be unplaced, in which case both resolve to Root and a new child of
			// Root is created when score > 0.
			if (node1 == node2)
			{
				//they are in the same node so are already related, check that the relationship isn't stronger
				if (score > node1.Score)
				{
					ExtractChildNode(node1, doc1, doc2, score);
					RemoveIfEmpty(node1);
				}
			}
			else
			{
				//the docs are in different family lines, so we need to figure out which branch to put the new node on,
				//or insert the node into one of the groups
				List<ClusterTreeNode> node1List;
				List<ClusterTreeNode> node2List;

				// The trails run from each doc's node up to and including the common parent, so
				// the last element of both is that parent.
				var commonParent = GetCommonParent(node1, node2, out node1List, out node2List);
				// A score no stronger than where the two lines already meet adds nothing, so the
				// tree is left unchanged.
				if (score > commonParent.Score)
				{
					if (node1List.Contains(node2))
					{
						//node2's line is a descendent of node1's line, so node1's docs get the combined score
						ApplyVerticalRelationship(node1, node1List, node2, doc1, doc2, score);
					}
					else if (node2List.Contains(node1))
					{
						//node1's line is a descendent of node2's line, so node2's docs get the combined score
						ApplyVerticalRelationship(node2, node2List, node1, doc2, doc1, score);
					}
					else
					{
						//node1's and node2's lines are on separate branches so need to be compared and joined
						ApplyRelationshipSeparateBranches(node1List, node2List, doc1, doc2, score);
					}

					// Moving docs out can leave a node empty with at most one child; it is
					// collapsed so the tree holds no dead levels.
					RemoveIfEmpty(node1);
					RemoveIfEmpty(node2);
				}
			}
		}

		private static void RemoveIfEmpty(ClusterTreeNode node)
		{
			// Root is never removed, and an empty node with two or more children still marks a
			// real branch point.
			if (node.Documents.Count == 0 && node.Children.Count < 2 && node.Parent != null)
			{
				//it was a temporary node that has been emptied, so throw it
				var parent = node.Parent;
				if (parent.Children.Remove(node) && node.Children.Count == 1)
				{
					//need to move the child up to the temp node's parent
					var child = node.Children.Single();
					child.Parent = parent;
					parent.Children.Add(child);
				}
			}
		}

		private void ExtractChildNode(ClusterTreeNode aNode, int doc1, int doc2, byte score)
		{
			//remove both docs from aNode and add a new node with the new score, containing those two documents
			aNode.Documents.Remove(doc1);
			aNode.Documents.Remove(doc2);

			// Removing docs that aren't present is a no-op, so this also works when only one doc
			// was in aNode.
			var child = new ClusterTreeNode(score, doc1, doc2);
			aNode.Children.Add(child);
			UpdateLookup(child, doc1, doc2);
		}

		private void ApplyVerticalRelationship(ClusterTreeNode lowerNode, List<ClusterTreeNode> lowerNodeAncestors,
			ClusterTreeNode upperNode, int lowerDoc, int upperDoc, byte score)
		{
			//we only know that lowerDoc and upperDoc are somehow related, so if (lowerDoc, score) < [upperDoc], and score is stronger than our
			//previous relationship, we'll create a new child node [lowerDoc, upperDoc] @ score.
			if (score > lowerNode.Score)
			{
				lowerNode.Documents.Remove(lowerDoc);
				upperNode.Documents.Remove(upperDoc);
				var child = new ClusterTreeNode(score, upperDoc, lowerDoc);
				lowerNode.Children.Add(child);
				UpdateLookup(child, upperDoc, lowerDoc);
			}
			else
			{
				//(lowerDoc, score) is stronger than the relationship so we need to insert tho new node in between (lowerDoc, relationshipscore) and whatever
				//the next child is up the tree, if there is one 
				if (score == lowerNode.Score)
				{
					upperNode.Documents.Remove(upperDoc);
					lowerNode.Documents.Add(upperDoc);
					UpdateLookup(lowerNode, upperDoc);
				}
				else
				{
					ClusterTreeNode upperInsertionPoint = null;
					ClusterTreeNode lowerInsertionPoint = lowerNode;
					foreach (var ancestor in lowerNodeAncestors)
					{
						// Ancestors run from the lower node upwards, so the first one at or below
						// score is where the new level belongs.
						if (ancestor.Score <= score)
						{
							upperInsertionPoint = ancestor;
							break;
						}
						lowerInsertionPoint = ancestor;
					}

					// If no ancestor scores at or below score, this is null and throws; Root at
					// score 0 normally ends the search first.
					if (upperInsertionPoint.Score == score)
					{
						//there's already a node at the required insertation score so just add the doc there.
						upperNode.Documents.Remove(upperDoc);
						upperInsertionPoint.Documents.Add(upperDoc);
						UpdateLookup(upperInsertionPoint,upperDoc);
					}
					else
					{
						//in between nodes so add the new one in there
						upperNode.Documents.Remove(upperDoc);
						var newNode = new ClusterTreeNode(score, upperDoc);
						// The new node sits between the two levels, taking over the branch that
						// led down to lowerNode.
						upperInsertionPoint.Children.Remove(lowerInsertionPoint);
						newNode.Children.Add(lowerInsertionPoint);
						upperInsertionPoint.Children.Add(newNode);
						UpdateLookup(newNode, upperDoc);
					}
				}
			}
		}

		private void ApplyRelationshipSeparateBranches(List<ClusterTreeNode> node1Ancestors, List<ClusterTreeNode> node2Ancestors,
			int doc1, int doc2, byte score)
		{
			// Both trails end at the common parent found by GetCommonParent, so this only fails if
			// the lists were built elsewhere.
			if(node1Ancestors.Last() != node2Ancestors.Last())
				throw new System.InvalidOperationException("Family lines must end in common ancestor");

			//This scenario can only happen if at least one of the nodes has parent nodes
			//so that affirms that both of these lists contain at least one. In fact at the moment
			//since doc0 will never have children they will both be at least lines of 2, but this
			//will probably need to change for detached documents
			
			if(node1Ancestors.Count <= 1 || node2Ancestors.Count <= 1)
				throw new System.InvalidOperationException("Family lines must be at least 2 deep");

			//The 0th element in each list is the doc's node, so 1st element in each is the easiest
			//to compare
			var node1Parent = node1Ancestors[node1Ancestors.Count - 2];
			// Count - 2 is the child of the common parent on each line, i.e. where the two
			// branches split.
			var node2Parent = node2Ancestors[node2Ancestors.Count - 2];

			// Equal scores mean both branches express the same strength under the same parent, so
			// they become one node.
			if (node1Parent.Score == node2Parent.Score)
			{
				//they are already at the same level so just merge the parent nodes on their scores:
				// if tree is A --> B ==> C --> A ==> D and we want to merge the root nodes B and D then the results should be
				// A --> B ==> C
				// ` ==> D
				MergeNodes(node1Parent, node2Parent);
			}
			else if (node1Parent.Score < node2Parent.Score)
			{
				//scores are different, so move the trunk with the lower score up under the higher score. So instead of:
				// A --> B ==> C ==> D
				// ` ==> E ==> F
				//We'll get:
				// A --> B ==> C ==> D
				//       ` ==> E --> F
				//Once the relationship is applied to the merged tree.
				node2Parent.Parent.Children.Remove(node2Parent);
				// The stronger-scored branch is nested under the weaker one, keeping scores rising
				// with depth; its Parent is not reassigned here.
				node1Parent.Children.Add(node2Parent);
			}
			else
			{
				//exact opposite to above
				node1Parent.Parent.Children.Remove(node1Parent);
				node2Parent.Children.Add(node1Parent);
			}

			// After restructuring, the docs share a closer ancestor, so the call is re-run and
			// resolves through one of the other cases.
			ApplyRelationship(doc1, doc2, score);
		}

		private void MergeNodes(ClusterTreeNode node1, ClusterTreeNode node2)
		{
			// Only siblings can merge; merging across parents would break the rising-score order
			// of each line.
			if (node1.Parent != node2.Parent)
				throw new System.InvalidOperationException("Cannot merge non-sibling nodes");

			node2.Parent.Children.Remove(node2);

			// node2's children keep Parent pointing to node2; only the lists and lookup are moved.
			node1.Children.AddRange(node2.Children);
			node1.Documents.AddRange(node2.Documents);
			// Without this the lookup would still send node2's docs to the detached node2.
			UpdateLookup(node1, node2.Documents);
		}

		/// <summary>
		/// Gets all clusters at a given threshold
		/// </summary>
		/// <param name="threshold"></param>
		/// <returns></returns>
		public IEnumerable<ClusterTreeNode> GetClusters(byte threshold)
		{
			// With threshold 0 this yields only Root, since every score is >= 0.
			return ScanPostOrder(Root, threshold);
		}

		private static IEnumerable<ClusterTreeNode> ScanPostOrder(ClusterTreeNode node, byte threshold)
		{
			//each node in a tree stores just the score that was required to join that node to the next node up. We need to get the cluster at a given threshold
			//and since clusters can branch out at lower threshold than a node's parent scored we need to look both down the tree, but also across branches.
			//Because sub trees with a stronger score will branch later down than sub trees with weaker scores, this can be achieved by getting the first cluster
			//from each of the children (recursively, starting with the lowest scoring child) in order from weakest to strongest, then subsequently the second
			//cluster, the third, etc. until there are no more clusters in each child tree. This call recursively iterates through to pass back a post order
			//traversal of the scanned tree.
			if (node.Score >= threshold)
			{
				yield return node;
			}
			else
			{
				foreach (var child in node.Children)
				{
					foreach (var postOrderChildNode in ScanPostOrder(child, threshold))
					{
						yield return postOrderChildNode;
					}
				}
			}
		}

		/// <summary>
		/// Removes a node from the tree
		/// </summary>
		/// <param name="cluster"></param>
		public void Remove(ClusterTreeNode cluster)
		{
			//pre order traversal of all nodes looking for the matching node and removing it from its parent.
			var nodeStack = new Stack<ClusterTreeNode>();
			nodeStack.Push(Root);

			while (nodeStack.Count > 0)
			{
				var node = nodeStack.Pop();
				for (int i = 0; i < node.Children.Count; i++)
				{
					var child = node.Children[i];
					// Children scoring above the target can't lead to it, since scores only rise
					// going down, so their subtrees are skipped.
					if (child.Score > cluster.Score)
						continue;

					if (child == cluster)
					{
						node.Children.RemoveAt(i);
						// Only the first match is removed; the lookup is not updated, so its docs
						// still map to the detached node.
						return;
					}
					nodeStack.Push(child);
				}
			}
		}

		/// <summary>
		/// Gets the current node in the tree containing the given doc ID
		/// </summary>
		/// <param name="id">The ID of the doc who's owner node should be returned</param>
		/// <returns>The node containing the specified doc</returns>
		private ClusterTreeNode NodeForDoc(int id)
		{
			if (_lookup.ContainsKey(id))
				return _lookup[id];
			// Unknown docs resolve to Root, so a first relationship places them directly under it.
			return Root;
		}

		/// <summary>
		/// Gets the common parent node of 2 family lines in the tree.
		/// </summary>
		/// <param name="node1"></param>
		/// <param name="node2"></param>
		/// <returns>The node that is the common parent of both node1 and node2, and therefore the line in which they diverge.</returns>
		internal static ClusterTreeNode GetCommonParent(ClusterTreeNode node1, ClusterTreeNode node2)
		{
			List<ClusterTreeNode> node1Trail;
			List<ClusterTreeNode> node2Trail;
			return GetCommonParent(node1, node2, out node1Trail, out node2Trail);
		}

		/// <summary>
		/// Gets the common parent node of 2 family lines in the tree, with a Breadcrumb trail for each node in its node line.
		/// </summary>
		/// <param name="node1"></param>
		/// <param name="node2"></param>
		/// <param name="node1Trail">Breadcrumb trail for node1's family line, ending where the two lines start diverging. It should be the same as node1
		/// up to the common parent node. Is an empty list if node1's line begins with the common parent node</param>
		/// <param name="node2Trail">Breadcrumb trail for node2's family line, ending where the two lines start diverging. It should be the same as node1
		/// up to the common parent node. Is an empty list if node2's line begins with the common parent node</param>
		/// <returns>The node that is the common parent of both node1 and node2, and therefore the line in which they diverge.</returns>
		internal static ClusterTreeNode GetCommonParent(ClusterTreeNode node1, ClusterTreeNode node2,
			out List<ClusterTreeNode> node1Trail, out List<ClusterTreeNode> node2Trail)
		{
			// Ancestors is walked from node2 upward, so the first hit in node1's set is the
			// nearest shared ancestor.
			var node1AncestorSet = node1.Ancestors.ToList();
			//the common parent is the intersect of the two node ancestor lists, so when we iterate one finding any that are contained in the other, we can
			//record the position just before it as the mutual ancestral oldest ancestor that they share. It's recorded in the trail of each node
			foreach (var ancestor in node2.Ancestors)
			{
				if (node1AncestorSet.Contains(ancestor))
				{
					node1Trail = BuildBreadcrumbTrail(node1, ancestor);
					node2Trail = BuildBreadcrumbTrail(node2, ancestor);
					return ancestor;
				}
			}

			//shouldn't be able to get here, but if you need a common parent and have two totally separate trees then I suppose you're screwed!
			node1Trail = new List<ClusterTreeNode>();
			node2Trail = new List<ClusterTreeNode>();
			// Reached only when no shared ancestor exists in the two ancestor lists; then one node
			// may itself be the other's ancestor.
			if (node1.Ancestors.Contains(node2))
			{
				node1Trail.Add(node2);
				return node2;
			}
			if (node2.Ancestors.Contains(node1))
			{
				node2Trail.Add(node1);
				return node1;
			}
			// Null here means the nodes are in separate trees; callers that read .Score would
			// throw.
			return null;
		}

		private static List<ClusterTreeNode> BuildBreadcrumbTrail(ClusterTreeNode startNode, ClusterTreeNode endNode)
		{
			var trail = new List<ClusterTreeNode>();
			trail.Add(startNode);
			if (startNode != endNode)
			{
				// The null check stops the walk if endNode is not actually above startNode,
				// leaving a trailing null in the list.
				while (startNode != null && startNode != endNode)
				{
					trail.Add(startNode.Parent);
					startNode = startNode.Parent;
				}
			}
			return trail;
		}

		private void UpdateLookup(ClusterTreeNode aNode, params int[] docs)
		{
			UpdateLookup(aNode, docs.AsEnumerable());
		}

		private void UpdateLookup(ClusterTreeNode aNode, IEnumerable<int> docs)
		{
			//node lookup to prevent traversing the tree each time a relationship is added
			foreach (var doc in docs)
			{
				// Later placements overwrite earlier ones, so each doc maps only to its most
				// recent node.
				if (!_lookup.ContainsKey(doc))
					_lookup.Add(doc, aNode);
				else
					_lookup[doc] = aNode;
			}
		}

		/// <summary>
		/// Merges another tree into this one. Any commonly-scored relationship between the trees will be combined.
		/// </summary>
		/// <param name="tree2"></param>
		public void MergeWith(ClusterTree tree2)
		{
			// Children are moved, not copied, so tree2 shares these nodes afterwards; same-score
			// branches are not combined here.
			foreach (var child in tree2.Root.Children)
			{
				Root.Children.Add(child);
				child.Parent = Root;
				// Re-indexes the whole moved subtree, since docs in nested nodes also need entries
				// in this tree's lookup.
				AddToLookup(child);
			}
		}

		private void AddToLookup(ClusterTreeNode node)
		{
			UpdateLookup(node, node.Documents);
			foreach (var child in node.Children)
			{
				AddToLookup(child);
			}
		}

		/// <summary>
		/// Returns a string representation of this <see cref="ClusterTree"/>
		/// </summary>
		/// <returns></returns>
		public string GetString()
		{
			return ToString(Root, "");
		}

		private string ToString(ClusterTreeNode node, string prefix)
		{
			var sb = new StringBuilder();

			sb.Append(prefix);
			// The ##0 format always prints at least one digit, so a score of 0 shows as "0".
			sb.AppendLine($"{node.Score:##0} [{string.Join(", ", node.Documents)}]");

			foreach (var child in node.Children)
			{
				// Each level adds " | " to the prefix so indentation shows depth.
				sb.Append(ToString(child, prefix + " | "));
			}

			return sb.ToString();
		}
	}
}
