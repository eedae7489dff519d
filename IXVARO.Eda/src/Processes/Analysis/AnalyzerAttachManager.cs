/*
 * Tracks the ancestors of the document being analyzed in a fixed array of up to 1024 nodes indexed
 * by nesting depth, so each slot holds the latest node seen at that depth. Initialize loads
 * existing inventory rows first and fixes the root depth. Each new child then goes through
 * InitializeForInsert, which derives its parent, family, mail store and container ids from the
 * slots above it, and then FinalizeInsert, which records the id it was given. UpdateNode flags a
 * node as changed, and flagged nodes are gathered into ParentOrFamilyNodesToUpdate when their slot
 * is reused or when Clear runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.Dps;
using IXVARO.Eda.Models;
using IXVARO.EdaData.Inventory;
using IXVARO.FileIdentification;

namespace IXVARO.Eda.Processes.Analysis
{
	internal class AnalyzerAttachManager
	{
		/// <summary>
		/// One document in the ancestor chain. It holds the ids that its children copy, and an
		/// UpdateRequired flag that is set when its values have changed.
		/// </summary>
		internal class AttachNode
		{
			public AttachNode(int id, FileCategory fileCat, long size)
			{
				Id = id;
				SetContainerType(fileCat);
			}

			public ContainerTypes ContainerType { get; internal set; }

			public int FamilyPid { get; set; }

			public bool HasChildren { get; set; }

			public int Id { get; set; }

			public int InventoryPid { get; set; }
			public int ContainerId { get; set; }
			public int MailstoreId { get; set; }
			public bool Decrypted { get; set; }
			public string Password { get; set; }

			public int Pid { get; set; }

			public bool UpdateRequired { get; set; }

			/// <summary>
			/// Sets the child's FamilyPid to this node's Id. A node is never made its own family
			/// member.
			/// </summary>
			public void AddFamilyMember(AttachNode child, long size)
			{
				if (child == this) return;
				child.FamilyPid = Id;
			}

			/// <summary>
			/// Anything that is not an archive, forensic image, email, mail store or UFDR counts as
			/// a compound document, so nodes built here never keep ContainerTypes.None.
			/// </summary>
			public void SetContainerType(FileCategory fileCat)
			{
                if (fileCat.IsArchive())
                {
                    ContainerType = ContainerTypes.Archive;
                }
                else if (fileCat.IsForensicImage())
                {
                    ContainerType = ContainerTypes.ForensicImage;
                }
                else if (fileCat.IsEmail())
                {
                    ContainerType = ContainerTypes.Email;
                }
                else if (fileCat.IsMailStore())
                {
                    ContainerType = ContainerTypes.MailStore;
                }
                else if(fileCat.IsUfdr())
                {
                    ContainerType = ContainerTypes.Ufdr;
                } else
                {
                    ContainerType = ContainerTypes.CompoundDocument;
                }
			}
		}
		
		internal enum ContainerTypes
		{
			None,
			MailStore,
			Email,
			Archive,
			ForensicImage,
			CompoundDocument,
			Ufdr
		}

		private const int MaxDepth = 1024;

		private readonly AttachNode[] _attachmentGraph;
		private readonly DateTime _minFilterDateTime;
		private int _rootDepth;
		private int _workingDepth;
		private readonly bool _cacheArchiveFiles;

		public AnalyzerAttachManager(DateTime minFilterDate, bool cacheArchiveFiles)
		{
			// The slot index is the document depth. A _workingDepth of -1 means nothing is
			// attached yet, and Current then returns null.
			_attachmentGraph = new AttachNode[MaxDepth];
			ParentOrFamilyNodesToUpdate = new List<AttachNode>();
			_workingDepth = -1;
			_minFilterDateTime = minFilterDate;
			_cacheArchiveFiles = cacheArchiveFiles;
		}

		public AttachNode Current
		{
			get
			{
				if (_workingDepth < 0) 
					return null;
				
				return _attachmentGraph[_workingDepth];
			}
		}

		public List<AttachNode> ParentOrFamilyNodesToUpdate { get; set; }

		public void Clear(int itemsToSkip = 1)
		{
			// Looks at _workingDepth slots starting at index itemsToSkip; for example, with
			// itemsToSkip 2 and working depth 3 it looks at slots 2, 3 and 4. Each flagged node is
			// queued once, because its flag is cleared as it is queued.
			foreach (var workingNode in _attachmentGraph.Skip(itemsToSkip).Take(_workingDepth).Where(x => x != null && x.UpdateRequired).ToList())
			{
				ParentOrFamilyNodesToUpdate.Add(workingNode);
				workingNode.UpdateRequired = false;
			}

			// Rewinds to the depth of the last inventory item loaded by Initialize, not to -1.
			_workingDepth = _rootDepth;
		}

		public void FinalizeInsert(int identity, DpsDocument item)
		{
			// InitializeForInsert filled this slot at the same depth with Id 0. The identity
			// replaces that 0, so later children read it as their Pid.
			var workingNode = _attachmentGraph[item.Depth];
			workingNode.Id = identity;
			workingNode.SetContainerType(item.FileCat);
		}

		public void Initialize(List<InventoryItem> items)
		{
			foreach (var item in items)
			{
				Initialize(item);
			}
		}

		private void Initialize(InventoryItem item)
		{
			var node = new AttachNode(item.Id, (FileCategory)item.FileCat, item.Size)
			{
				Id = item.Id,
				InventoryPid = item.InventoryPid,
				Pid = item.Pid,
				FamilyPid = item.FamilyPid,
				ContainerId = item.ContainerId,
				MailstoreId = item.MailStoreId,
				HasChildren = item.HasChildren,
				Decrypted = item.Decrypted,
				Password = item.Password
			};

			// Each item overwrites the slot for its level, and the last item processed sets both
			// the working depth and the root depth that Clear returns to.
			Attach(node, item.Lvl);

			_workingDepth = item.Lvl;
			_rootDepth = _workingDepth;
		}

		public void InitializeForInsert(DpsDocument item)
		{
			// When moving back up the tree, for example from a document at depth 3 to a new one at
			// depth 2, flagged nodes from slot 2 onward are flushed first and the working depth is
			// rewound.
			if (item.Depth < _workingDepth)
			{
				Clear(item.Depth);
			}
			
			// The slot one level up holds the parent. Marking it HasChildren for the first time
			// also flags it for update.
			var parentNode = _attachmentGraph[item.Depth-1];
			
			if (!parentNode.HasChildren)
			{
				parentNode.HasChildren = true;
				parentNode.UpdateRequired = true;
			}

			// Id stays 0 until FinalizeInsert. The child inherits the parent's InventoryPid and
			// takes the parent's Id as its Pid.
			var node = new AttachNode(0, item.FileCat, item.Size)
			{
				InventoryPid = parentNode.InventoryPid,
				Pid = parentNode.Id
			};

			Attach(node, item.Depth);

			AttachNode familyNode;

            if (item.OriginatorCat.IsMailStore()
                || item.OriginatorCat.IsUfdr
                ()) //Helps ensure email attachments won't be flattened if nonviewable files are to be excluded by family member.
			{
				// The family head depends on the originator. For a mail store or UFDR it is the
				// node at depth 1; for an archive or forensic image it is the outermost ancestor
				// that is an email or compound document, and there may be none; otherwise it is
				// the node at depth 0.
				familyNode = _attachmentGraph[1];
			}
			else
			{
                if (item.OriginatorCat.IsArchiveOrForensicImage())
                {
                    familyNode = _attachmentGraph
                        .Take(item.Depth)
                        .FirstOrDefault(a =>
                            a.ContainerType == ContainerTypes.Email || a.ContainerType == ContainerTypes.CompoundDocument);
                }
                else
                {
                    familyNode = _attachmentGraph[0];
                }
			}
			familyNode?.AddFamilyMember(node, item.Size);

			// Takes the nearest enclosing mail store, or 0 if there is none.
			var mailstore= _attachmentGraph.Take(item.Depth).LastOrDefault(a => a.ContainerType == ContainerTypes.MailStore);
			node.MailstoreId = mailstore?.Id ?? 0;

			// The nearest enclosing mail store or UFDR becomes the container. Archives also count,
			// but only when archive files are cached.
			var container =  _cacheArchiveFiles ? _attachmentGraph.Take(item.Depth).LastOrDefault(a => a.ContainerType == ContainerTypes.MailStore || a.ContainerType == ContainerTypes.Archive || a.ContainerType == ContainerTypes.Ufdr)
                : _attachmentGraph.Take(item.Depth).LastOrDefault(a => a.ContainerType == ContainerTypes.MailStore || a.ContainerType == ContainerTypes.Ufdr);
			node.ContainerId = container?.Id ?? 0;

			_workingDepth = item.Depth;
		}

		public bool IsEmailDescendant(DpsDocument doc)
		{
			// Returns true when any ancestor above this depth is an email.
			return _attachmentGraph.Take(doc.Depth).Any(a => a.ContainerType == ContainerTypes.Email);
		}

		public int UpdateNode(DpsDocument doc)
		{
			var workingNode = _attachmentGraph[doc.Depth];
			workingNode.SetContainerType(doc.FileCat);
			// The decryption state and password are copied from the document only for archives
			// whose password differs from the stored one.
			if (workingNode.ContainerType == ContainerTypes.Archive && workingNode.Password != doc.Password)
			{
				workingNode.Decrypted = doc.IsDecrypted;
				workingNode.Password = doc.Password;
			}
			workingNode.UpdateRequired = true;

			return workingNode.Id;
		}

		private void Attach(AttachNode node, int index)
		{
			// The node being replaced is queued if it still has unsaved changes, so they are not
			// lost when its slot is reused.
			var parentNode = _attachmentGraph[index];
			if (parentNode?.UpdateRequired == true)
			{
				ParentOrFamilyNodesToUpdate.Add(parentNode);
			}

			_attachmentGraph[index] = node;
		}
	}
}
