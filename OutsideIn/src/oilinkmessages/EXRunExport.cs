namespace oilinkmessages
{


    /// <summary>
    /// Request to run an opened export.
    /// </summary>
    public sealed class EXRunExport : Google.Protobuf.IMessage<EXRunExport>, System.IEquatable<EXRunExport>, Google.Protobuf.IDeepCloneable<EXRunExport> {

        private static readonly Google.Protobuf.MessageParser<EXRunExport> _parser = new Google.Protobuf.MessageParser<EXRunExport>(() => new EXRunExport());

        private Google.Protobuf.UnknownFieldSet _unknownFields;

        public const int HandleFieldNumber = 1;
        private long handle_;

        public const int RunAndCloseFieldNumber = 2;
        private bool runAndClose_;

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static Google.Protobuf.MessageParser<EXRunExport> Parser {
            get { return _parser; }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
            get { return OILinkMessagesReflection.Descriptor.MessageTypes[18]; }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
            get { return Descriptor; }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public EXRunExport() {
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public EXRunExport(EXRunExport other) : this() {
            handle_ = other.handle_;
            runAndClose_ = other.runAndClose_;
            _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public EXRunExport Clone() {
            return new EXRunExport(this);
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
        public bool RunAndClose {
            get { return runAndClose_; }
            set { runAndClose_ = value; }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) {
            return Equals(other as EXRunExport);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(EXRunExport other) {
            if (ReferenceEquals(other, null)) {
                return false;
            }
            if (ReferenceEquals(other, this)) {
                return true;
            }
            if (Handle != other.Handle) return false;
            if (RunAndClose != other.RunAndClose) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
            int hash = 1;
            if (Handle != 0L) hash ^= Handle.GetHashCode();
            if (RunAndClose) hash ^= RunAndClose.GetHashCode();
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
            if (RunAndClose) {
                output.WriteRawTag(16);
                output.WriteBool(RunAndClose);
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
            if (RunAndClose) {
                size += 1 + 1;
            }
            if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(EXRunExport other) {
            if (other == null) {
                return;
            }
            if (other.Handle != 0L) {
                Handle = other.Handle;
            }
            if (other.RunAndClose) {
                RunAndClose = other.RunAndClose;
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
                        RunAndClose = input.ReadBool();
                        break;
                }
            }
        }
    }
}
