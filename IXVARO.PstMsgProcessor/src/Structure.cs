using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IXVARO.PstMsgProcessor.Util;

namespace IXVARO.PstMsgProcessor
{
	/// <summary>
	/// Represents a StorageObject from MS-OXCMSG (2.2.1.1), Storage Object section and the associated DirectoryEntries.
	/// </summary>
	public abstract class StorageObjectStructure
	{
		protected StorageObjectStructure(string name)
		{
			Id = UInt32.MaxValue;
			Name = name;
			DirectoryEntries = new List<DirectoryEntry>();
			ParentId = UInt32.MaxValue;
			PropertiesData = new List<byte[]>();
		}

		/// <summary>
		/// Directory entries contained within this StorageObject.
		/// </summary>
		public List<DirectoryEntry> DirectoryEntries { get; }

		/// <summary>
		/// Flag indicating whether this StorageObject has containing DirectoryEntries that describe properties.
		/// </summary>
		public bool HasProperties { get; set; }

		/// <summary>
		/// Unique ID of this object.
		/// </summary>
		public uint Id { get; set; }

		/// <summary>
		/// Friendly name of this object.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// ID of the parent object.
		/// </summary>
		public uint ParentId { get; set; }

		/// <summary>
		/// PropertyDataEntries from any child DirectoryEntries that represent properties
		/// of this StorageObject.
		/// </summary>
		public List<byte[]> PropertiesData { get; }
	}

	/// <summary>
	/// Represents an email Attachment StorageObject from MS-OXCMSG (2.2.7), Attachment StorageObject.
	/// </summary>
	public class AttachmentStructure : StorageObjectStructure
	{
		public AttachmentStructure(string name) : base(name)
		{
			EmbeddedMessage = null;
		}

		/// <summary>
		/// The MessageStructure contained within this AttachmentStructure.
		/// </summary>
		public MessageStructure EmbeddedMessage { get; set; }
	}

	/// <summary>
	/// Represents an email Message StorageObject from MS-OXCMSG (2.2.4), __nameid_version1.0 StorageObject.
	/// </summary>
	public class MessageStructure : StorageObjectStructure
	{
		public MessageStructure(string name) : base(name)
		{
			NameIdEntries = new List<DirectoryEntry>();
			Attachments = new List<AttachmentStructure>();
			Recipients = new List<RecipientStructure>();
		}

		/// <summary>
		/// List of any Attachments contained within this MessageStructure.
		/// </summary>
		public List<AttachmentStructure> Attachments { get; }

		/// <summary>
		/// If true, this MessageStructure was built out of the root __nameid_version1.0 DirectoryEntries,
		/// denoting the parent of all other Message classes, which all live inside it.
		/// </summary>
		public bool IsRootStructure => NameIdEntries.Any();

		/// <summary>
		/// If this is the Root MessageStructure, it contains the __nameid_version1.0 DirectoryEntries.
		/// </summary>
		/// <remarks>See MS-OXCMSG 2.2.4.3</remarks>
		public List<DirectoryEntry> NameIdEntries { get; }

		/// <summary>
		/// List of any Recipients contained within this MessageStructure.
		/// </summary>
		public List<RecipientStructure> Recipients { get; }
	}

	/// <summary>
	/// Represents an email Recipient StorageObject from MS-OXCMSG (2.2.8), Recipient StorageObject.
	/// </summary>
	public class RecipientStructure : StorageObjectStructure
	{
		public RecipientStructure(string name) : base(name)
		{
		}
	}

	/// <summary>
	/// Specifies information about the storage of objects inside of a compound file.<para />
	/// Each DirectoryEntry is one of the following object types:<para />
	/// Unallocated, Stream Object, Root Storage Object, Storage Object
	/// </summary>
	/// <remarks>See MS-CFB 2.6.1 Compound File Directory Entry</remarks>
	public class DirectoryEntry
	{
		#region Constants

		private const string MsgGuid = "00020d0b-0000-0000-c000-000000000046";
		private const string PropertiesStreamName = "__properties_version1.0";
		private const string PropertyNamePrefix = "__substg1.0_";
		public const string RootEntryName = "Root Entry";

		#endregion

		#region Public members

		/// <summary>
		/// This field contains the stream ID of the child of this object, as an offset in 4 byte units.
		/// </summary>
		public uint ChildId { get; set; }

		/// <summary>
		/// Represents the CLSID of this directory entry. Cloned storage objects MUST have a different CLSID than their original counterparts when placed in different parent storage objects to conform to the MS-CFB.
		/// </summary>
		/// <remarks>See MS-CFB 2.6.1</remarks>
		public Guid ClsId { get; set; }

		/// <summary>
		/// Value stored in the node color flag.
		/// </summary>
		/// <remarks>See MS-CFB 2.6.1</remarks>
		public ColorFlag ColorFlag { get; set; }

		/// <summary>
		/// This field contains 64-bit Windows FILETIME format of the creation time in UTC. Must be zero for objects of any type other than a storage object.
		/// </summary>
		public ulong CreationTime { get; set; }

		/// <summary>
		/// The data stored for this object.
		/// </summary>
		/// <remarks>While this is set as a byte[] property, only StreamObject DirectoryEntries should store data.</remarks>
		public byte[] Data { get; private set; }

		/// <summary>
		/// This field is for diagnostic purposes. When writing, this field may be set to zero.
		/// </summary>
		public int FatDataLength { get; set; }

		/// <summary>
		/// Offsets start at 0 and are incremented sequentially for entries of the directory stream.
		/// </summary>
		public uint Id { get; set; }

		/// <summary>
		/// This field contains the stream ID of the left sibling of this object, as an offset in 4 byte units, from the other children of its parent storage object. 
		/// If there is no left sibling, this value MUST be set to NOSTREAM 0xFFFFFFFF. When writing an existing compound file, this is usually left unchanged. 
		/// When creating a new compound file, this SHOULD be set to NOSTREAM 0xFFFFFFFF. When reading an existing compound file, the reader SHOULD ignore this value. 
		/// If the compound file is ill-formed such that following the left sibling child pointers from any child of storage object S eventually results in a cycle then the file is ill-formed. 
		/// A reader of such an ill-formed compound file SHOULD return a read error.
		/// </summary>
		public uint LeftSiblingId { get; set; }

		/// <summary>
		/// This field contains 64-bit Windows FILETIME format of the modified time in UTC. Must be zero for objects of any type other than a storage object.
		/// </summary>
		public ulong ModifiedTime { get; set; }

		/// <summary>
		/// This field contains Unicode string for the storage or stream name in UTF16. Up to 32 UTF-16 characters are allowed, including a terminating null character. 
		/// When comparing names, case is ignored; that is, the directory entry stream of name "file1" is considered to be the same as one of name "FILE1". When writing an existing compound file, this is usually left unchanged. 
		/// When creating a new compound file, this SHOULD be set to empty. When reading an existing compound file, the reader SHOULD ignore this value.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// This field MUST match the length of the Directory Entry Name Unicode string in bytes. The length MUST be a multiple of 2, and include the terminating null character in the count. This length MUST NOT exceed 64, the maximum size of the Directory Entry Name field.
		/// </summary>
		public int NameLength { get; private set; }

		/// <summary>
		/// This field MUST be 0x00, 0x01, 0x02, or 0x05, depending on the actual type of object. All other values are not valid.
		/// </summary>
		public DirectoryObjectType ObjectType { get; set; }

		/// <summary>
		/// Defines left or right position of a node in a binary tree.
		/// </summary>
		/// <remarks>This value is stored in different ways in different MS-CFB implementations. Here, this property encompasses a combination of both the 
		/// parent direction enum property, as well as the parent ID member so that it can be based on the former.</remarks>
		public ParentDirection ParentDirection { get; set; }

		/// <summary>
		/// ID of this entry's parent.
		/// </summary>
		public uint ParentId { get; set; }

		/// <summary>
		/// Get the MAPI PropertyType of this DirectoryEntry.
		/// </summary>
		public PropertyType PropertyType { get; set; }

		/// <summary>
		/// User-defined data for this entry.
		/// </summary>
		public ushort PropertyValue { get; set; }

		/// <summary>
		/// This field contains the stream ID of the right sibling of this object, as an offset in 4 byte units, from the other children of its parent storage object. 
		/// If there is no right sibling, this value MUST be set to NOSTREAM 0xFFFFFFFF. When writing an existing compound file, this is usually left unchanged. 
		/// When creating a new compound file, this SHOULD be set to NOSTREAM 0xFFFFFFFF. When reading an existing compound file, the reader SHOULD ignore this value. 
		/// If the compound file is ill-formed such that following the right sibling child pointers from any child of storage object S eventually results in a cycle then the file is ill-formed. 
		/// A reader of such an ill-formed compound file SHOULD return a read error.
		/// </summary>
		public uint RightSiblingId { get; set; }

		/// <summary>
		/// This field contains the first sector location if this is a stream object. If this is the root storage object, and the file 
		/// contains a mini stream, this is the first sector of the mini stream. In all other cases it is not used, and must be set to 0.
		/// </summary>
		public uint StartingSectorLocation { get; set; }

		/// <summary>
		/// This field contains the user-defined bit flags for this DirectoryEntry. When writing an existing compound file, this is usually left unchanged. 
		/// When creating a new compound file, this SHOULD be set to all zeros. When reading an existing compound file, the reader SHOULD ignore this value.
		/// </summary>
		public uint StateBits { get; set; }

		/// <summary>
		/// This field contains the size of the user-defined data if this is a stream object, in bytes. If this is a storage object or root storage object, this field MUST be all zeroes.
		/// </summary>
		public ulong StreamSize { get; private set; }

		#endregion

		#region Public helper properties

		/// <summary>
		/// Returns 'true' if this object is a StreamObject, and contains properties of it's parent object.
		/// </summary>
		public bool IsPropertiesStream => ObjectType == DirectoryObjectType.StreamObject && Name == PropertiesStreamName;

		/// <summary>
		/// Returns 'true' if this object is a StreamObject, and contains properties of it's parent object.
		/// </summary>
		public bool IsPropertyEntry => ObjectType == DirectoryObjectType.StreamObject && Name.StartsWith(PropertyNamePrefix);

		/// <summary>
		/// Returns 'true' if this DirectoryEntry represents a Top Level StorageObject.
		/// </summary>
		public bool IsTopLevel => Support.GetMessageStorageType(Name) == MessageStorageType.TopLevel;

		/// <summary>
		/// True if this object is a NameId structure.
		/// </summary>
		public bool IsNameId => Support.GetMessageStorageType(Name) == MessageStorageType.NameId;

		/// <summary>
		/// True if this object represents an Attachment.
		/// </summary>
		public bool IsAttachment => Support.GetMessageStorageType(Name) == MessageStorageType.Attachment;

		/// <summary>
		/// True if this object represents an embedded MessageStructure.
		/// </summary>
		public bool IsEmbeddedMessage => Support.GetMessageStorageType(Name) == MessageStorageType.EmbeddedMessage;

		/// <summary>
		/// True if this object represents a named recipient.
		/// </summary>
		public bool IsRecipient => Support.GetMessageStorageType(Name) == MessageStorageType.Recipient;

		/// <summary>
		/// True if this object is a Storage Object.
		/// </summary>
		public bool IsStorage => IsTopLevel || IsNameId || IsAttachment || IsEmbeddedMessage || IsRecipient;

		#endregion

		#region Public Methods

		public static DirectoryEntry CreateDirectoryEntry(byte[] buffer, uint id)
		{
			return new DirectoryEntry(buffer, id);
		}

		public static DirectoryEntry CreateRootStorageEntry()
		{
			return new DirectoryEntry(DirectoryObjectType.RootStorageObject)
			{
				Id = 0,
				Name = RootEntryName,
				NameLength = GetNameLength(RootEntryName),
				ClsId = new Guid(MsgGuid),
				ModifiedTime = (ulong)DateTime.Now.ToFileTimeUtc()
			};
		}

		public static DirectoryEntry CreateStorageObjectEntry()
		{
			return CreateStorageObjectEntry(String.Empty);
		}

		public static DirectoryEntry CreateStorageObjectEntry(string name)
		{
			return new DirectoryEntry(DirectoryObjectType.StorageObject)
			{
				Name = name,
				NameLength = GetNameLength(name),
				CreationTime = (ulong)DateTime.Now.ToFileTimeUtc(),
				ModifiedTime = (ulong)DateTime.Now.ToFileTimeUtc()
			};
		}

		public static DirectoryEntry CreateStreamObjectEntry()
		{
			return new DirectoryEntry(DirectoryObjectType.StreamObject);
		}

		public static DirectoryEntry CreateStreamObjectEntry(string name)
		{
			return new DirectoryEntry(DirectoryObjectType.StreamObject) { Name = name, NameLength = GetNameLength(name) };
		}

		/// <summary>
		/// Create a StreamObject DirectoryEntry for a property object with the given id and type.
		/// </summary>
		public static DirectoryEntry CreateStreamObjectEntry(ushort propId, PropertyType propType)
		{
			var name = PropertyNamePrefix + Bytes.HexShort(propId, false) + Bytes.HexShort((ushort)propType, false);
			return new DirectoryEntry(DirectoryObjectType.StreamObject) { Name = name, NameLength = GetNameLength(name) };
		}

		public static DirectoryEntry CreateUnallocatedObjectEntry()
		{
			return new DirectoryEntry(DirectoryObjectType.Unallocated);
		}

		public void AddData(byte[] data)
		{
			if (data == null)
				return;

			Data = data;

			if (StreamSize == 0)
				StreamSize = (ulong)data.Length;
		}

		/// <summary>
		/// Get a 128 byte array that represents this DirectoryEntry.
		/// </summary>
		public byte[] GetDirectoryEntryBytes()
		{
			var entryData = new byte[128];
			var nameData = Encoding.Unicode.GetBytes(Name);

			//set all Name bytes
			Array.Copy(nameData, entryData, nameData.Length);

			//set name lenth
			Array.Copy(BitConverter.GetBytes((short)NameLength), 0, entryData, 64, 2);

			//set type
			entryData[66] = (byte)ObjectType;

			//color flag
			entryData[67] = (byte)ColorFlag;

			//left sibling id
			Array.Copy(BitConverter.GetBytes(LeftSiblingId), 0, entryData, 68, 4);

			//right sibling id
			Array.Copy(BitConverter.GetBytes(RightSiblingId), 0, entryData, 72, 4);

			//child id
			Array.Copy(BitConverter.GetBytes(ChildId), 0, entryData, 76, 4);

			//ClsId
			Array.Copy(ClsId.ToByteArray(), 0, entryData, 80, 16);

			//state bits
			Array.Copy(BitConverter.GetBytes(StateBits), 0, entryData, 96, 4);

			//creation time
			Array.Copy(BitConverter.GetBytes(CreationTime), 0, entryData, 100, 8);

			//modified time
			Array.Copy(BitConverter.GetBytes(ModifiedTime), 0, entryData, 108, 8);

			//data start
			Array.Copy(BitConverter.GetBytes(StartingSectorLocation), 0, entryData, 116, 4);

			//stream size
			Array.Copy(BitConverter.GetBytes(StreamSize), 0, entryData, 120, 8);

			return entryData;
		}

		/// <summary>
		/// Compare this DirectoryEntry to another, based on the algorithm described in MS-CFB 2.6.4
		/// </summary>
		public bool IsSmaller(DirectoryEntry otherEntry)
		{
			if (NameLength != otherEntry.NameLength)
				return NameLength < otherEntry.NameLength;

			for (var i = 0; i < Name.Length; i++)
			{
				if (Name[i] != otherEntry.Name[i])
				{
					return Name[i] < otherEntry.Name[i];
				}
			}

			return false;
		}

		public void SetStreamSize(ulong streamSize)
		{
			if (ObjectType != DirectoryObjectType.RootStorageObject)
				throw new Exception("The StreamSize property can be manually set only for the Root Entry DirectoryEntry object.");

			StreamSize = streamSize;
		}

		#endregion

		#region Private Helpers

		/// <summary>
		/// Create a blank DirectoryEntry of the given type.
		/// </summary>
		private DirectoryEntry(DirectoryObjectType objectType)
		{
			Name = String.Empty;
			FatDataLength = -1;
			Id = UInt32.MaxValue;
			ParentDirection = ParentDirection.None;
			ParentId = UInt32.MaxValue;
			ObjectType = objectType;
			ColorFlag = ColorFlag.Red;
			ChildId = UInt32.MaxValue;
			LeftSiblingId = UInt32.MaxValue;
			RightSiblingId = UInt32.MaxValue;
			ClsId = Guid.Empty;
			PropertyType = PropertyType.PtypUnspecified;
		}

		/// <summary>
		/// Create a new DirectoryEntry from a 128 byte array.
		/// </summary>
		/// <remarks>See MS-CFB 2.6.1</remarks>
		private DirectoryEntry(byte[] buffer, uint id)
		{
			FatDataLength = -1;
			Id = id;
			ParentDirection = ParentDirection.None;
			ParentId = UInt32.MaxValue;
			Data = null;
			PropertyValue = 0;
			PropertyType = PropertyType.PtypNull;

			//set the name
			Name = String.Empty;
			NameLength = BitConverter.ToUInt16(buffer, 64);
			if (NameLength != 0)
			{
				var length = Math.Max(Math.Min(NameLength, 64) - 2, 0);
				var nameBytes = new byte[length];
				Array.Copy(buffer, nameBytes, length);
				Name = Encoding.Unicode.GetString(nameBytes).Trim();
				while (Name.Length > 0 && Char.IsControl(Name[0]))
				{
					Name = Name.Substring(1);
				}
				while (Name.Length > 0 && Char.IsControl(Name[Name.Length - 1]))
				{
					Name = Name.Substring(0, Name.Length - 1);
				}
			}

			//set the object type
			var objType = buffer[66];
			var definedObjType = Enum.IsDefined(typeof(DirectoryObjectType), objType) ? objType : (byte)DirectoryObjectType.Invalid;
			ObjectType = (DirectoryObjectType)definedObjType;

			//set the color flag
			ColorFlag = (ColorFlag)buffer[67];

			//set the left sibling id
			LeftSiblingId = BitConverter.ToUInt32(buffer, 68);

			//set the right sibling id
			RightSiblingId = BitConverter.ToUInt32(buffer, 72);

			//set the child id
			ChildId = BitConverter.ToUInt32(buffer, 76);

			//set the CLSID
			var clsBuffer = new byte[16];
			Array.Copy(buffer, 80, clsBuffer, 0, 16);
			ClsId = new Guid(clsBuffer);

			//set the state bits
			StateBits = BitConverter.ToUInt32(buffer, 96);

			//set the creation time
			CreationTime = BitConverter.ToUInt64(buffer, 100);

			//set the modified time
			ModifiedTime = BitConverter.ToUInt64(buffer, 108);

			//set the sector start
			StartingSectorLocation = BitConverter.ToUInt32(buffer, 116);

			//set the stream size
			StreamSize = BitConverter.ToUInt64(buffer, 120);
		}

		/// <summary>
		/// Get the name length of the name, including the UNICODE_NULL terminator, in bytes.
		/// </summary>
		private static int GetNameLength(string name)
		{
			return (name.Length + 1) * 2;
		}

		#endregion
	}
}
