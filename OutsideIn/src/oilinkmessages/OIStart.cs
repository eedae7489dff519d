/*
 * Wraps a single ProcessId integer as a protobuf message that can be parsed, written, merged,
 * compared and hashed. Parsing starts from Parser, which builds an empty instance and fills it
 * through MergeFrom(CodedInputStream). WriteTo writes ProcessId only when it is non-zero, and
 * CalculateSize counts the same bytes so buffers can be sized ahead of writing. Unrecognised tags
 * are kept in _unknownFields and written back after the known field.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace oilinkmessages {

  public sealed class OIStart : pb::IMessage<OIStart>
      , global::System.IEquatable<OIStart>
  {
    /// <summary>
    /// One parser serves all reads; its factory hands each parse a new empty instance.
    /// </summary>
    private static readonly pb::MessageParser<OIStart> _parser = new pb::MessageParser<OIStart>(() => new OIStart());
    /// <summary>
    /// Null until an unrecognised tag is read or merged, so every use is guarded or goes through
    /// UnknownFieldSet helpers.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<OIStart> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 4 in the shared file descriptor's message list; it must line up with this message's
      // position there.
      get { return global::oilinkmessages.OILinkMessagesReflection.Descriptor.MessageTypes[4]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public OIStart() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public OIStart(OIStart other) : this() {
      // ProcessId is copied as a value, and the unknown-field set is cloned so neither message
      // sees changes to the other's set.
      processId_ = other.processId_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public OIStart Clone() {
      return new OIStart(this);
    }

    /// <summary>Field number for the "processId" field.</summary>
    public const int ProcessIdFieldNumber = 1;
    /// <summary>
    /// Wire field 1; zero means unset and is never written.
    /// </summary>
    private int processId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int ProcessId {
      get { return processId_; }
      set {
        processId_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as OIStart);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(OIStart other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // The unknown-field sets are compared after ProcessId; two null sets are equal.
      if (ProcessId != other.ProcessId) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Seeded with 1 and XORed with the non-zero ProcessId, so ProcessId 3 gives 1 ^ 3 = 2 and
      // ProcessId 1 gives 0.
      int hash = 1;
      if (ProcessId != 0) hash ^= ProcessId.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      if (ProcessId != 0) {
        // Tag 8 encodes field 1 as a varint, the field number shifted left three bits with wire
        // type 0.
        output.WriteRawTag(8);
        output.WriteInt32(ProcessId);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      // Must match WriteTo: ProcessId 127 fits in one varint byte, giving 2, while 128 needs two,
      // giving 3; negatives take 11.
      if (ProcessId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(ProcessId);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(OIStart other) {
      if (other == null) {
        return;
      }
      // Merging a zero ProcessId leaves the existing value in place.
      if (other.ProcessId != 0) {
        ProcessId = other.ProcessId;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at end of input and the loop stops; a repeated field 1 keeps its last
      // value.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Any tag but 8 is stored rather than dropped, so a later WriteTo reproduces it.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 8: {
            ProcessId = input.ReadInt32();
            break;
          }
        }
      }
    }

  }

}
