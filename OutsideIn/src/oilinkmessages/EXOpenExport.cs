namespace oilinkmessages
{


    /// <summary>
    /// Request to open an export on a handle.
    /// </summary>
    public sealed class EXOpenExport : Google.Protobuf.IMessage<EXOpenExport>, System.IEquatable<EXOpenExport>, Google.Protobuf.IDeepCloneable<EXOpenExport> {

        private static readonly Google.Protobuf.MessageParser<EXOpenExport> _parser = new Google.Protobuf.MessageParser<EXOpenExport>(() => new EXOpenExport());

        private Google.Protobuf.UnknownFieldSet _unknownFields;

        public const int HandleFieldNumber = 1;
        private long handle_;

        public const int FormatFieldNumber = 2;
        private int format_;

        public const int IoIdFieldNumber = 3;
        private int ioId_;

        public const int IoTypeFieldNumber = 4;
        private IOType ioType_;

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static Google.Protobuf.MessageParser<EXOpenExport> Parser {
            get { return _parser; }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
            get { return OILinkMessagesReflection.Descriptor.MessageTypes[17]; }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
            get { return Descriptor; }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public EXOpenExport() {
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public EXOpenExport(EXOpenExport other) : this() {
            handle_ = other.handle_;
            format_ = other.format_;
            ioId_ = other.ioId_;
            ioType_ = other.ioType_;
            _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public EXOpenExport Clone() {
            return new EXOpenExport(this);
        }

        /// <remarks/>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public long Handle {
            get { return handle_; }
            set { handle_ = value; }
        }

        /// <remarks/>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int Format {
            get { return format_; }
            set { format_ = value; }
        }

        /// <remarks/>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int IoId {
            get { return ioId_; }
            set { ioId_ = value; }
        }

        /// <remarks/>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public IOType IoType {
            get { return ioType_; }
            set { ioType_ = value; }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) {
            return Equals(other as EXOpenExport);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(EXOpenExport other) {
            if (ReferenceEquals(other, null)) {
                return false;
            }
            if (ReferenceEquals(other, this)) {
                return true;
            }
            if (Handle != other.Handle) return false;
            if (Format != other.Format) return false;
            if (IoId != other.IoId) return false;
            if (IoType != other.IoType) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
            int hash = 1;
            if (Handle != 0L) hash ^= Handle.GetHashCode();
            if (Format != 0) hash ^= Format.GetHashCode();
            if (IoId != 0) hash ^= IoId.GetHashCode();
            if (IoType != default(IOType)) hash ^= IoType.GetHashCode();
            if (_unknownFields != null) {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString() {
            return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(Google.Protobuf.CodedOutputStream output) {
            if (Handle != 0L) {
                output.WriteRawTag(8);
                output.WriteInt64(Handle);
            }
            if (Format != 0) {
                output.WriteRawTag(16);
                output.WriteInt32(Format);
            }
            if (IoId != 0) {
                output.WriteRawTag(24);
                output.WriteInt32(IoId);
            }
            if (IoType != default(IOType)) {
                output.WriteRawTag(32);
                output.WriteEnum((int)IoType);
            }
            if (_unknownFields != null) {
                _unknownFields.WriteTo(output);
            }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize() {
            int size = 0;
            if (Handle != 0L) {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt64Size(Handle);
            }
            if (Format != 0) {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt32Size(Format);
            }
            if (IoId != 0) {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt32Size(IoId);
            }
            if (IoType != default(IOType)) {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeEnumSize((int)IoType);
            }
            if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(EXOpenExport other) {
            if (other == null) {
                return;
            }
            if (other.Handle != 0L) {
                Handle = other.Handle;
            }
            if (other.Format != 0) {
                Format = other.Format;
            }
            if (other.IoId != 0) {
                IoId = other.IoId;
            }
            if (other.IoType != default(IOType)) {
                IoType = other.IoType;
            }
            _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(Google.Protobuf.CodedInputStream input) {
            uint tag;
            while ((tag = input.ReadTag()) != 0) {
                switch (tag) {
                    default:
                        _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                        break;
                    case 8:
                        Handle = input.ReadInt64();
                        break;
                    case 16:
                        Format = input.ReadInt32();
                        break;
                    case 24:
                        IoId = input.ReadInt32();
                        break;
                    case 32:
                        IoType = (IOType)input.ReadEnum();
                        break;
                }
            }
        }
    }
}
