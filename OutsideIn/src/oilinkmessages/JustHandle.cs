/*
 * Carries one 64-bit Handle as a protobuf message and converts it to and from the binary wire
 * format. Parser creates an empty instance and fills it with MergeFrom(CodedInputStream), while
 * WriteTo and CalculateSize write and measure it. A Handle of zero is neither written nor merged,
 * so zero and "absent" read the same. Unrecognised tags survive in _unknownFields and are
 * re-emitted after the handle.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace oilinkmessages {

  /// <summary>
  /// Request with only the handle needed
  /// </summary>
  public sealed class JustHandle : pb::IMessage<JustHandle>
      , global::System.IEquatable<JustHandle>
  {
    /// <summary>
    /// Shared across parses; every parse starts from the fresh empty instance this factory returns.
    /// </summary>
    private static readonly pb::MessageParser<JustHandle> _parser = new pb::MessageParser<JustHandle>(() => new JustHandle());
    /// <summary>
    /// Null until an unknown tag arrives, so the hash, write and size code check it first.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<JustHandle> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 5 in the shared descriptor's message list; it must match this message's position
      // there.
      get { return global::oilinkmessages.OILinkMessagesReflection.Descriptor.MessageTypes[5]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public JustHandle() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public JustHandle(JustHandle other) : this() {
      // The handle is copied by value, and the unknown-field set is cloned so it is not shared.
      handle_ = other.handle_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public JustHandle Clone() {
      return new JustHandle(this);
    }

    /// <summary>Field number for the "handle" field.</summary>
    public const int HandleFieldNumber = 1;
    /// <summary>
    /// Wire field 1, encoded as an int64 varint.
    /// </summary>
    private long handle_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long Handle {
      get { return handle_; }
      set {
        handle_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as JustHandle);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(JustHandle other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // After the handle matches, the unknown-field sets must also be equal; two null sets count
      // as equal.
      if (Handle != other.Handle) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // A long hashes as its low 32 bits XOR its high 32 bits, so Handle 1L<<32 hashes to 1 and
      // the result is 1 ^ 1 = 0; Handle 5 gives 1 ^ 5 = 4.
      if (Handle != 0L) hash ^= Handle.GetHashCode();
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
      if (Handle != 0L) {
        // Tag 8 is field 1 with wire type 0, written as an unsigned varint of the 64-bit value.
        output.WriteRawTag(8);
        output.WriteInt64(Handle);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      // One tag byte plus the varint length: Handle 1L<<32 needs 33 bits, which is five 7-bit
      // groups, for 6 bytes in all; a negative handle uses 1 + 10 = 11.
      if (Handle != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Handle);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(JustHandle other) {
      if (other == null) {
        return;
      }
      // A zero handle in the source never replaces a non-zero one here.
      if (other.Handle != 0L) {
        Handle = other.Handle;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // Runs until ReadTag returns 0 at the end of input; a repeated handle field keeps the last
      // value read.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Any tag other than 8, including field 1 sent with another wire type, is kept in
            // _unknownFields.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 8: {
            Handle = input.ReadInt64();
            break;
          }
        }
      }
    }

  }

}
