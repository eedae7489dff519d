/*
 * Defines three protobuf message classes for the oilinkmessages protocol: one holds a path string
 * plus an int flags value, one holds a handle, two int ids and an IOType, and one holds a parent,
 * a type and four long data values. Each class parses through its static Parser, which fills a
 * fresh instance through MergeFrom(CodedInputStream), writes itself with WriteTo, and copies
 * itself with Clone or the copy constructor. CalculateSize must agree byte for byte with what
 * WriteTo emits. A field at its default value (zero, the empty string or IOType.Iofile) is skipped
 * when writing, hashing and merging, so a default value can't be told apart from an absent one.
 * Fields that a class does not recognise are kept in an UnknownFieldSet, written back out, and
 * included in Equals and GetHashCode.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;

using System;
using System.IO;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace oilinkmessages {
  /// <summary>
  /// Holds a path and an int flags value; Path is field 1, written length-delimited, and FIFlags is
  /// field 2, written as a varint.
  /// </summary>
  public sealed class FIGetFileIdViaPath : pb::IMessage<FIGetFileIdViaPath>
  {
    /// <summary>
    /// Shared parser whose factory lambda makes a fresh empty instance for every parse, which
    /// MergeFrom(CodedInputStream) then fills.
    /// </summary>
    private static readonly pb::MessageParser<FIGetFileIdViaPath> _parser = new pb::MessageParser<FIGetFileIdViaPath>(() => new FIGetFileIdViaPath());
    /// <summary>
    /// Keeps input fields whose tags this class does not match; it stays null until one arrives,
    /// and every method that uses it checks for null first.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<FIGetFileIdViaPath> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // The index must match this message's position in the MessageTypes list of the
      // OILinkMessagesReflection descriptor, or reflection would describe a different message; the
      // three classes here use 8, 9 and 10.
      get { return global::oilinkmessages.OILinkMessagesReflection.Descriptor.MessageTypes[8]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      // Forwards to the static Descriptor, so code that holds the object only as an IMessage gets
      // the same descriptor.
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public FIGetFileIdViaPath() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public FIGetFileIdViaPath(FIGetFileIdViaPath other) : this() {
      // Strings are immutable, so the copy can share path_; the unknown fields go through
      // UnknownFieldSet.Clone rather than a plain assignment.
      path_ = other.path_;
      fIFlags_ = other.fIFlags_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public FIGetFileIdViaPath Clone() {
      return new FIGetFileIdViaPath(this);
    }

    /// <summary>Field number for the "path" field.</summary>
    public const int PathFieldNumber = 1;
    /// <summary>
    /// Starts as the empty string rather than null, so the Length checks in WriteTo, CalculateSize,
    /// MergeFrom and GetHashCode can read it without a null test.
    /// </summary>
    private string path_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string Path {
      get { return path_; }
      set {
        // Null is rejected with an ArgumentNullException, which keeps the non-null rule that the
        // Length checks rely on; assign an empty string to clear the path.
        path_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "FIFlags" field.</summary>
    public const int FIFlagsFieldNumber = 2;
    private int fIFlags_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int FIFlags {
      get { return fIFlags_; }
      set {
        fIFlags_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      // The as cast yields null for an object of any other type, and for null itself, and the
      // typed overload then returns false.
      return Equals(other as FIGetFileIdViaPath);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(FIGetFileIdViaPath other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // String inequality here is an ordinal comparison, so paths that differ only in case count
      // as different.
      if (Path != other.Path) return false;
      if (FIFlags != other.FIFlags) return false;
      // Unknown fields take part in equality, so two messages with equal known fields but
      // different unrecognised data compare unequal; the static Equals treats two null sets as
      // equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      // The hash starts at 1 and XORs in each non-default field, so an empty message with no
      // unknown fields hashes to 1; default fields are skipped on both sides, which keeps the hash
      // consistent with Equals.
      int hash = 1;
      if (Path.Length != 0) hash ^= Path.GetHashCode();
      if (FIFlags != 0) hash ^= FIFlags.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      // Produces JSON text meant for logging and debugging, not the binary wire form that WriteTo
      // produces.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // An empty Path is not written at all, so a reader sees the field as absent and gets the
      // empty default back.
      if (Path.Length != 0) {
        // Tag 10 is (field 1 << 3) | wire type 2, the length-delimited form used for strings.
        output.WriteRawTag(10);
        output.WriteString(Path);
      }
      if (FIFlags != 0) {
        // Tag 16 is (field 2 << 3) | wire type 0, a varint.
        output.WriteRawTag(16);
        // WriteInt32 sign-extends negative values, so a negative FIFlags takes ten bytes on the
        // wire.
        output.WriteInt32(FIFlags);
      }
      if (_unknownFields != null) {
        // Unrecognised fields read earlier are written after the known ones, so a message that
        // passes through this class keeps that data.
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (Path.Length != 0) {
        // Each present field costs one tag byte, since every tag in this class is below 128 and so
        // fits in a single varint byte, plus the size of its value; for Path "abc" and FIFlags 5
        // the total is 1 + (1 length byte + 3) + 1 + 1 = 7 bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Path);
      }
      if (FIFlags != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(FIFlags);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(FIGetFileIdViaPath other) {
      // A null source does nothing, rather than throwing.
      if (other == null) {
        return;
      }
      // Only non-default source values overwrite the current ones, so a merge cannot reset Path to
      // empty or FIFlags to 0; assign those directly instead.
      if (other.Path.Length != 0) {
        Path = other.Path;
      }
      if (other.FIFlags != 0) {
        FIFlags = other.FIFlags;
      }
      // Unknown fields from the source are combined into this message's set, which may still be
      // null afterwards if both were null.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of input, which ends the loop; if a field appears more than
      // once in the input, each later value overwrites the earlier one, so the last one wins.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any tag not matched below, including a known field number sent with a different wire
            // type, is stored as an unknown field instead of causing a failure.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            // Goes through the Path setter, so the non-null check also applies to parsed input.
            Path = input.ReadString();
            break;
          }
          case 16: {
            FIFlags = input.ReadInt32();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Holds a long handle, two int ids and an IOType; fields 1 to 3 are varints, and IoType, field
  /// 4, is written as an enum varint.
  /// </summary>
  public sealed class DAOpenNextDocument : pb::IMessage<DAOpenNextDocument>
  {
    private static readonly pb::MessageParser<DAOpenNextDocument> _parser = new pb::MessageParser<DAOpenNextDocument>(() => new DAOpenNextDocument());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<DAOpenNextDocument> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      get { return global::oilinkmessages.OILinkMessagesReflection.Descriptor.MessageTypes[9]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DAOpenNextDocument() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DAOpenNextDocument(DAOpenNextDocument other) : this() {
      // All four fields are value types, so plain assignment copies them completely.
      handle_ = other.handle_;
      ioId_ = other.ioId_;
      fiId_ = other.fiId_;
      ioType_ = other.ioType_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DAOpenNextDocument Clone() {
      return new DAOpenNextDocument(this);
    }

    /// <summary>Field number for the "handle" field.</summary>
    public const int HandleFieldNumber = 1;
    private long handle_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public long Handle {
      get { return handle_; }
      set {
        handle_ = value;
      }
    }

    /// <summary>Field number for the "ioId" field.</summary>
    public const int IoIdFieldNumber = 2;
    private int ioId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int IoId {
      get { return ioId_; }
      set {
        ioId_ = value;
      }
    }

    /// <summary>Field number for the "fiId" field.</summary>
    public const int FiIdFieldNumber = 3;
    private int fiId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int FiId {
      get { return fiId_; }
      set {
        fiId_ = value;
      }
    }

    /// <summary>Field number for the "ioType" field.</summary>
    public const int IoTypeFieldNumber = 4;
    /// <summary>
    /// IOType.Iofile is the value treated as the default here; it plays the role that zero plays
    /// for the numeric fields, so Iofile is never written, hashed or merged.
    /// </summary>
    private global::oilinkmessages.IOType ioType_ = global::oilinkmessages.IOType.Iofile;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public global::oilinkmessages.IOType IoType {
      get { return ioType_; }
      set {
        ioType_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as DAOpenNextDocument);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(DAOpenNextDocument other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Handle != other.Handle) return false;
      if (IoId != other.IoId) return false;
      if (FiId != other.FiId) return false;
      if (IoType != other.IoType) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // Follows the same XOR scheme as the other classes; for IoType, Iofile is skipped in the
      // same way that zero is skipped for the numbers.
      if (Handle != 0L) hash ^= Handle.GetHashCode();
      if (IoId != 0) hash ^= IoId.GetHashCode();
      if (FiId != 0) hash ^= FiId.GetHashCode();
      if (IoType != global::oilinkmessages.IOType.Iofile) hash ^= IoType.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      if (Handle != 0L) {
        // Tags 8, 16, 24 and 32 are field numbers 1 to 4 shifted left by three with wire type 0,
        // so each tag is eight more than the previous one.
        output.WriteRawTag(8);
        output.WriteInt64(Handle);
      }
      if (IoId != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(IoId);
      }
      if (FiId != 0) {
        output.WriteRawTag(24);
        output.WriteInt32(FiId);
      }
      if (IoType != global::oilinkmessages.IOType.Iofile) {
        output.WriteRawTag(32);
        // The enum is written as its int value, so a number that names no IOType member is written
        // in the same way.
        output.WriteEnum((int) IoType);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (Handle != 0L) {
        // A long varint takes 1 to 10 bytes; for example, Handle 300 needs 2 value bytes, so 3
        // bytes with its tag.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Handle);
      }
      if (IoId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(IoId);
      }
      if (FiId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(FiId);
      }
      if (IoType != global::oilinkmessages.IOType.Iofile) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) IoType);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(DAOpenNextDocument other) {
      if (other == null) {
        return;
      }
      if (other.Handle != 0L) {
        Handle = other.Handle;
      }
      if (other.IoId != 0) {
        IoId = other.IoId;
      }
      if (other.FiId != 0) {
        FiId = other.FiId;
      }
      // Because Iofile counts as the default, merging cannot switch IoType back to Iofile once
      // another value has been set.
      if (other.IoType != global::oilinkmessages.IOType.Iofile) {
        IoType = other.IoType;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 8: {
            // Tag 8 is field 1 as a varint; ReadInt64 reads the full 64-bit handle.
            Handle = input.ReadInt64();
            break;
          }
          case 16: {
            IoId = input.ReadInt32();
            break;
          }
          case 24: {
            FiId = input.ReadInt32();
            break;
          }
          case 32: {
            // ReadEnum returns the raw int, and the cast keeps numbers that IOType does not name,
            // so they survive a later WriteTo unchanged.
            IoType = (global::oilinkmessages.IOType) input.ReadEnum();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Holds six long fields, Parent, Type and Data1 to Data4, numbered 1 to 6 and each written as a
  /// varint.
  /// </summary>
  public sealed class DAOpenDocumentObject : pb::IMessage<DAOpenDocumentObject>
  {
    private static readonly pb::MessageParser<DAOpenDocumentObject> _parser = new pb::MessageParser<DAOpenDocumentObject>(() => new DAOpenDocumentObject());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<DAOpenDocumentObject> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      get { return global::oilinkmessages.OILinkMessagesReflection.Descriptor.MessageTypes[10]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DAOpenDocumentObject() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DAOpenDocumentObject(DAOpenDocumentObject other) : this() {
      // Every field is a long, so assignment gives the copy its own values, and only the
      // unknown-field set needs a Clone call.
      parent_ = other.parent_;
      type_ = other.type_;
      data1_ = other.data1_;
      data2_ = other.data2_;
      data3_ = other.data3_;
      data4_ = other.data4_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DAOpenDocumentObject Clone() {
      return new DAOpenDocumentObject(this);
    }

    /// <summary>Field number for the "parent" field.</summary>
    public const int ParentFieldNumber = 1;
    private long parent_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public long Parent {
      get { return parent_; }
      set {
        parent_ = value;
      }
    }

    /// <summary>Field number for the "type" field.</summary>
    public const int TypeFieldNumber = 2;
    private long type_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public long Type {
      get { return type_; }
      set {
        type_ = value;
      }
    }

    /// <summary>Field number for the "data1" field.</summary>
    public const int Data1FieldNumber = 3;
    private long data1_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public long Data1 {
      get { return data1_; }
      set {
        data1_ = value;
      }
    }

    /// <summary>Field number for the "data2" field.</summary>
    public const int Data2FieldNumber = 4;
    private long data2_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public long Data2 {
      get { return data2_; }
      set {
        data2_ = value;
      }
    }

    /// <summary>Field number for the "data3" field.</summary>
    public const int Data3FieldNumber = 5;
    private long data3_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public long Data3 {
      get { return data3_; }
      set {
        data3_ = value;
      }
    }

    /// <summary>Field number for the "data4" field.</summary>
    public const int Data4FieldNumber = 6;
    private long data4_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public long Data4 {
      get { return data4_; }
      set {
        data4_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as DAOpenDocumentObject);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(DAOpenDocumentObject other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Parent != other.Parent) return false;
      if (Type != other.Type) return false;
      if (Data1 != other.Data1) return false;
      if (Data2 != other.Data2) return false;
      if (Data3 != other.Data3) return false;
      if (Data4 != other.Data4) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // Because the fields are combined with XOR, equal values in two fields cancel out: with
      // Data1 = Data2 = 7 and all else default, the hash is 1 ^ 7 ^ 7 = 1, the same as for an
      // empty message, while Equals still tells them apart.
      if (Parent != 0L) hash ^= Parent.GetHashCode();
      if (Type != 0L) hash ^= Type.GetHashCode();
      if (Data1 != 0L) hash ^= Data1.GetHashCode();
      if (Data2 != 0L) hash ^= Data2.GetHashCode();
      if (Data3 != 0L) hash ^= Data3.GetHashCode();
      if (Data4 != 0L) hash ^= Data4.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Fields are written in field-number order, 1 to 6, with tags 8, 16, 24, 32, 40 and 48.
      if (Parent != 0L) {
        output.WriteRawTag(8);
        output.WriteInt64(Parent);
      }
      if (Type != 0L) {
        output.WriteRawTag(16);
        output.WriteInt64(Type);
      }
      if (Data1 != 0L) {
        output.WriteRawTag(24);
        output.WriteInt64(Data1);
      }
      if (Data2 != 0L) {
        output.WriteRawTag(32);
        output.WriteInt64(Data2);
      }
      if (Data3 != 0L) {
        output.WriteRawTag(40);
        output.WriteInt64(Data3);
      }
      if (Data4 != 0L) {
        output.WriteRawTag(48);
        output.WriteInt64(Data4);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (Parent != 0L) {
        // A negative long always takes 10 varint bytes, so a field such as Data1 = -1 costs 11
        // bytes with its tag.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Parent);
      }
      if (Type != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Type);
      }
      if (Data1 != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Data1);
      }
      if (Data2 != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Data2);
      }
      if (Data3 != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Data3);
      }
      if (Data4 != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Data4);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(DAOpenDocumentObject other) {
      if (other == null) {
        return;
      }
      // As in the other classes, only non-zero source values are copied, so a merge never clears a
      // field that is already set.
      if (other.Parent != 0L) {
        Parent = other.Parent;
      }
      if (other.Type != 0L) {
        Type = other.Type;
      }
      if (other.Data1 != 0L) {
        Data1 = other.Data1;
      }
      if (other.Data2 != 0L) {
        Data2 = other.Data2;
      }
      if (other.Data3 != 0L) {
        Data3 = other.Data3;
      }
      if (other.Data4 != 0L) {
        Data4 = other.Data4;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // Loops until ReadTag returns 0 at the end of input; the tags matched below are the same
      // ones WriteTo emits, so a written message reads back into equal field values.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 8: {
            Parent = input.ReadInt64();
            break;
          }
          case 16: {
            Type = input.ReadInt64();
            break;
          }
          case 24: {
            Data1 = input.ReadInt64();
            break;
          }
          case 32: {
            Data2 = input.ReadInt64();
            break;
          }
          case 40: {
            Data3 = input.ReadInt64();
            break;
          }
          case 48: {
            // Tag 48 is field 6 as a varint; any later occurrence of it in the input overwrites
            // this value.
            Data4 = input.ReadInt64();
            break;
          }
        }
      }
    }

  }

}

#endregion Designer generated code
