/*
 * Builds a suffix tree over a list of T in the style of Ukkonen's online algorithm, adding one
 * source element per step, and answers whether a sequence occurs in the source. Edges are
 * InternalNode objects that store only a start index and a length into the shared source list; a
 * negative length marks a leaf whose edge runs to the end of the text. The private Suffix holds
 * the active point: an origin node plus the span StartIndex..EndIndex still to walk below it.
 * AddPrefix splits edges, adds leaves and sets suffix links, and Canonize then moves the active
 * point down past any edge the span fully covers. Matches walks from the root, comparing elements
 * with edge labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Analytics.Common.DataStructures
{
	public class SuffixTree<T>
	{
		/// <summary>
		/// Origin is the node walked from, and source elements StartIndex..EndIndex spell the part
		/// of the current suffix that lies on an edge below it; at creation the span is empty
		/// (start 0, end -1).
		/// </summary>
		private class Suffix
		{
			public ISuffixTreeNode<T> Origin;
			private readonly IList<T> _sourceString;
			public int StartIndex;
			public int EndIndex;

			public int Length { get { return EndIndex - StartIndex + 1; } }

			public Suffix(IList<T> sourceString, ISuffixTreeNode<T> origin)
			{
				_sourceString = sourceString;
				Origin = origin;
				StartIndex = 0;
				EndIndex = -1;
			}

			public bool IsExplicit
			{
				get
				{
					return StartIndex > EndIndex;
				}
			}

			public void Canonize()
			{
				if (IsExplicit)
				{
					return;
				}

				var firstChar = _sourceString[StartIndex];
				var edge = Origin.FindEdge(firstChar);
				// Walks down while the whole edge fits in the span: a span of 5 over an edge of
				// length 3 moves Origin to that edge and leaves a span of 2.
				while (GetLength(edge, _sourceString.Count) <= Length)
				{
					StartIndex += edge.Length;
					Origin = edge;

					// Looks up the next edge only while span elements remain; once StartIndex
					// passes EndIndex the point sits on Origin itself.
					if (StartIndex <= EndIndex)
					{
						edge = Origin.FindEdge(_sourceString[StartIndex]);
					}
				}
			}
		}

		private readonly RootNode<T> _root;
		/// <summary>
		/// Every node keeps this same list reference and reads its labels through indices into it.
		/// </summary>
		private readonly IList<T> _sourceText;

		// ReSharper disable once StaticMemberInGenericType
		private static readonly IEqualityComparer<T> Comparer = EqualityComparer<T>.Default;

		public SuffixTree(IList<T> sourceText)
		{
			_root = new RootNode<T>();

			_sourceText = sourceText;

			// A null or empty source leaves a root with no children.
			if (IsNullOrEmpty(sourceText))
			{
				return;
			}

			var active = new Suffix(sourceText, _root);

			for (var currIndex = 0; currIndex < sourceText.Count; currIndex++)
			{
				this.AddPrefix(ref active, currIndex);
			}
		}

		private static bool IsNullOrEmpty(ICollection<T> sourceText)
		{
			return sourceText == null || sourceText.Count == 0;
		}

		public ISuffixTreeNode<T> Root { get { return _root; } }

		private void AddPrefix(ref Suffix active, int index)
		{
			//End the old suffix and begin a new one
			InternalNode<T> needsSuffixLink = null;
			ISuffixTreeNode<T> parent;
			// The element this phase extends every current suffix with.
			var t = _sourceText[index];

			while (true)
			{
				parent = active.Origin;

				InternalNode<T> edge = null;
				// With an empty span the point is on a node, so an existing edge that starts with
				// t means the suffix is already present and the phase ends.
				if (active.IsExplicit)
				{
					edge = active.Origin.FindEdge(t);
					if (edge != null)
					{
						break;
					}

					// We must insert starting from 'parent'
				}
				else
				{
					// Get the transition-edge
					edge = active.Origin.FindEdge(_sourceText[active.StartIndex]);

					// Second chance: this may just be an S transition, we don't need to split
					if (Comparer.Equals(edge[active.Length], t))
					{
						// The element just past the span on this edge already equals t, so no
						// split or leaf is needed.
						break;
					}

					// We will split here approximately like the explicit case for the remainder of what follows
					parent = SplitEdge(edge, active);
				}

				// Create a new edge; we hit the implicit case or the explicit case
				parent.AddChild(new InternalNode<T>(_sourceText, index));

				// The internal node made in the previous round of this phase gets its suffix link
				// to the node just created or reached.
				if (needsSuffixLink != null)
				{
					// This is our second parent in a row (or third string on a pass),
					// link it to the internally inserted node
					needsSuffixLink.SuffixLink = parent;
				}

				// Mark this node so that it gets he right linkage the next time we create a node
				needsSuffixLink = parent as InternalNode<T>;

				// At the root the suffix shrinks by dropping its first span element; elsewhere the
				// point follows the suffix link, and falls back to the root when there is none.
				if (active.Origin is RootNode<T>)
				{
					active.StartIndex++;
				}
				else
				{
					active.Origin = active.Origin.SuffixLink ?? _root;
				}

				// Clean up any mess we've made while walking the tree
				active.Canonize();
			}

			// we finished the suffix implicitly
			if (needsSuffixLink != null)
			{
				// Links the last internal node created to the node where the phase stopped.
				needsSuffixLink.SuffixLink = parent;
			}

			// Adds the new element to the active span, and Canonize restores a span shorter than
			// its edge.
			active.EndIndex++;
			active.Canonize();
		}

		/// <summary>
		/// Example: an edge with Index 2 and Length 5, split at a span of 2, yields a new node with
		/// Index 2 and Length 2 whose child is the old edge, now Index 4 and Length 3.
		/// </summary>
		private ISuffixTreeNode<T> SplitEdge(InternalNode<T> edge, Suffix active)
		{
			var newNode = new InternalNode<T>(_sourceText, edge.Index, active.Length);
			edge.Index = edge.Index + active.Length;
			// Leaves keep length -1 so they still run to the end of the text.
			if (!edge.IsLeaf)
			{
				edge.Length = edge.Length - active.Length;
			}
			newNode.AddChild(edge);

			active.Origin.RemoveChild(edge);
			active.Origin.AddChild(newNode);

			return newNode;
		}

		/// <summary>
		/// An empty sequence returns true. The root's length is 0, so the first element goes
		/// straight to the child lookup.
		/// </summary>
		public bool Matches(IList<T> s)
		{
			ISuffixTreeNode<T> node = _root;

			var currentEdgeLength = GetLength(node, _sourceText.Count);
			var lengthWalked = 0;
			foreach (var t in s)
			{
				if (currentEdgeLength > lengthWalked)
				{
					// We're walking down an edge
					if (!Comparer.Equals(node[lengthWalked], t))
					{
						return false;
					}

					lengthWalked++;

					continue;
				}

				// On to a new node
				node = node.Children.FirstOrDefault(x => Comparer.Equals(x[0], t));
				if (node == null)
				{
					return false;
				}

				// The child lookup already matched the edge's first element, so comparison resumes
				// at offset 1.
				lengthWalked = 1;
				currentEdgeLength = GetLength(node, _sourceText.Count);
			}

			return true;
		}

		/// <summary>
		/// The root gives 0 and an inner edge gives its stored Length. A leaf gives cursor minus
		/// Index: Index 3 with a text of 10 gives 7.
		/// </summary>
		private static int GetLength(ISuffixTreeNode<T> edge, int currentCursor)
		{
			var internalNode = edge as InternalNode<T>;
			if (internalNode == null)
			{
				return 0;
			}

			if (internalNode.IsLeaf)
			{
				return currentCursor - internalNode.Index;
			}

			return internalNode.Length;
		}
	}

	/// <summary>
	/// An edge plus the node below it; Index and Length locate its label in the source, and a
	/// negative Length makes it a leaf.
	/// </summary>
	public class InternalNode<T> : ISuffixTreeNode<T>
	{
		// ReSharper disable once StaticMemberInGenericType
		private static readonly IEqualityComparer<T> Comparer = EqualityComparer<T>.Default;

		private readonly List<ISuffixTreeNode<T>> _children;
		private readonly IList<T> _sourceText;

		/// <summary>
		/// The default length of -1 creates a leaf.
		/// </summary>
		internal InternalNode(IList<T> sourceText, int startIndex, int length = -1, List<ISuffixTreeNode<T>> children = null)
		{
			if (sourceText == null)
			{
				throw new ArgumentNullException("sourceText");
			}
			_sourceText = sourceText;

			Index = startIndex;
			Length = length;
			_children = children ?? new List<ISuffixTreeNode<T>>();
		}

		public IEnumerable<ISuffixTreeNode<T>> Children
		{
			get { return _children; }
		}

		public int Index { get; internal set; }
		public int Length { get; internal set; }
		public bool IsLeaf { get { return Length < 0; } }

		public IList<T> Value
		{
			get
			{
				// Leaves and zero-length nodes pass -1 as the length.
				var len = Length <= 0 ? -1 : Length;
				return _sourceText.Substring(Index, len);
			}
		}

		public ISuffixTreeNode<T> SuffixLink { get; internal set; }

		public void AddChild(ISuffixTreeNode<T> node)
		{
			_children.Add(node);
		}

		public void RemoveChild(ISuffixTreeNode<T> node)
		{
			_children.Remove(node);
		}

		public bool StartsWith(T c)
		{
			return Comparer.Equals(_sourceText[Index], c);
		}

		public override string ToString()
		{
			return "{" + Value + "}";
		}

		internal void ClearChildren()
		{
			_children.Clear();
		}

		/// <summary>
		/// Linear scan of the children by first element; returns null when none matches.
		/// </summary>
		public InternalNode<T> FindEdge(T c)
		{
			return Children.FirstOrDefault(x => Comparer.Equals(c, x[0])) as InternalNode<T>;
		}

		/// <summary>
		/// Offsets are relative to the edge start: Index 4 with offset 2 reads source[6].
		/// </summary>
		public T this[int offset]
		{
			get
			{
				return _sourceText[this.Index + offset];
			}
		}

	}

	/// <summary>
	/// The unlabelled top node: Index -1, Length 0, no suffix link, and its indexer always throws.
	/// </summary>
	internal class RootNode<T> : ISuffixTreeNode<T>
	{
		private readonly List<ISuffixTreeNode<T>> _children = new List<ISuffixTreeNode<T>>();

		public IEnumerable<ISuffixTreeNode<T>> Children
		{
			get { return _children; }
		}

		public int Index { get { return -1; } }
		public int Length { get { return 0; } }
		public IList<T> Value { get { return new T[0]; } }

		public ISuffixTreeNode<T> SuffixLink
		{
			get { return null; }
		}

		public void AddChild(ISuffixTreeNode<T> node)
		{
			_children.Add(node);
		}

		public void RemoveChild(ISuffixTreeNode<T> node)
		{
			_children.Remove(node);
		}

		public bool StartsWith(T c)
		{
			return false;
		}

		public InternalNode<T> FindEdge(T c)
		{
			return Children.FirstOrDefault(x => Equals(c, x[0])) as InternalNode<T>;
		}

		public T this[int offset]
		{
			get
			{
				throw new ArgumentOutOfRangeException();
			}
		}
	}
}
