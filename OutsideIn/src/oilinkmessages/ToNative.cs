/*
 * Defines the protobuf message ToNative, which carries an enum Type plus thirty optional nested
 * payload messages, each held in its own field that is null when absent. Encoding goes through
 * WriteTo, whose per-field byte counts CalculateSize has to match. Decoding goes through Parser or
 * MergeFrom(CodedInputStream), which reads tags until the input ends and sends each one to its
 * field. Tags it does not recognise are kept in _unknownFields, so they survive a read-then-write
 * round trip. Clone, the copy constructor and MergeFrom(ToNative) copy submessages rather than
 * share them. Equals and GetHashCode cover the same fields, unknown ones included.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Designer generated code

using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf.WellKnownTypes;

namespace oilinkmessages {
  /// <summary>
  /// Every field starts at its default: Type is Invalid and each payload is null. WriteTo and
  /// CalculateSize skip defaults, so a new instance encodes to zero bytes until something is set or
  /// unknown fields are read.
  /// </summary>
  public sealed class ToNative : pb::IMessage<ToNative> {
    /// <summary>
    /// Shared parser whose factory lambda builds a new, empty ToNative for each parse. The parser
    /// then fills that instance through MergeFrom(CodedInputStream), so parsed results start with
    /// no state in common.
    /// </summary>
    private static readonly pb::MessageParser<ToNative> _parser = new pb::MessageParser<ToNative>(() => new ToNative());
    /// <summary>
    /// Holds fields whose tags MergeFrom(CodedInputStream) did not recognise. It stays null until
    /// the first such tag arrives, which is why WriteTo, CalculateSize and GetHashCode test it for
    /// null before using it.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>
    /// Exposes the shared parser; ParseFrom on it returns a new ToNative populated by
    /// MergeFrom(CodedInputStream).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ToNative> Parser { get { return _parser; } }

    /// <summary>
    /// Reflection descriptor for this message, taken from the message list of the file-level
    /// descriptor in OILinkMessagesReflection.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // The index selects by position, so it depends on the order in which the file descriptor
      // lists its message types.
      get { return global::oilinkmessages.OILinkMessagesReflection.Descriptor.MessageTypes[1]; }
    }

    /// <summary>
    /// Explicit IMessage member that forwards to the static Descriptor, so code reaching the
    /// message through the interface gets the same descriptor object as the static property.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    /// <summary>
    /// Leaves every field at its initializer value: Type is Invalid, and all payloads and
    /// _unknownFields are null.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ToNative() {
    }

    /// <summary>
    /// Deep copy: each payload that is present is cloned rather than shared, so later edits to one
    /// message's submessages do not show through the other. Null payloads stay null.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ToNative(ToNative other) : this() {
      // The enum is a value, so a plain assignment is enough and nothing needs cloning.
      type_ = other.type_;
      // Every payload line below has the same shape: clone when present, keep null when absent.
      justHandle_ = other.justHandle_ != null ? other.justHandle_.Clone() : null;
      daOpenSubdocumentById_ = other.daOpenSubdocumentById_ != null ? other.daOpenSubdocumentById_.Clone() : null;
      daSaveTreeRecord_ = other.daSaveTreeRecord_ != null ? other.daSaveTreeRecord_.Clone() : null;
      daSetOption_ = other.daSetOption_ != null ? other.daSetOption_.Clone() : null;
      exOpenExport_ = other.exOpenExport_ != null ? other.exOpenExport_.Clone() : null;
      createNewFileResponse_ = other.createNewFileResponse_ != null ? other.createNewFileResponse_.Clone() : null;
      daSaveInputObject_ = other.daSaveInputObject_ != null ? other.daSaveInputObject_.Clone() : null;
      ioGetFileSizeResponse_ = other.ioGetFileSizeResponse_ != null ? other.ioGetFileSizeResponse_.Clone() : null;
      ioData_ = other.ioData_ != null ? other.ioData_.Clone() : null;
      ioDataEof_ = other.ioDataEof_ != null ? other.ioDataEof_.Clone() : null;
      daOpenDocument_ = other.daOpenDocument_ != null ? other.daOpenDocument_.Clone() : null;
      exRunExport_ = other.exRunExport_ != null ? other.exRunExport_.Clone() : null;
      ioGetFileInfoResponse_ = other.ioGetFileInfoResponse_ != null ? other.ioGetFileInfoResponse_.Clone() : null;
      daOpenTreeRecord_ = other.daOpenTreeRecord_ != null ? other.daOpenTreeRecord_.Clone() : null;
      openFileResponse_ = other.openFileResponse_ != null ? other.openFileResponse_.Clone() : null;
      exAddKeyValuePairs_ = other.exAddKeyValuePairs_ != null ? other.exAddKeyValuePairs_.Clone() : null;
      daOpenNextDocument_ = other.daOpenNextDocument_ != null ? other.daOpenNextDocument_.Clone() : null;
      daOpenDocumentObject_ = other.daOpenDocumentObject_ != null ? other.daOpenDocumentObject_.Clone() : null;
      hiliteStampImages_ = other.hiliteStampImages_ != null ? other.hiliteStampImages_.Clone() : null;
      hilites_ = other.hilites_ != null ? other.hilites_.Clone() : null;
      exApplyHilites_ = other.exApplyHilites_ != null ? other.exApplyHilites_.Clone() : null;
      exRedactText_ = other.exRedactText_ != null ? other.exRedactText_.Clone() : null;
      exCountPages_ = other.exCountPages_ != null ? other.exCountPages_.Clone() : null;
      newPageCallbackResponse_ = other.newPageCallbackResponse_ != null ? other.newPageCallbackResponse_.Clone() : null;
      createNewTempFileResponse_ = other.createNewTempFileResponse_ != null ? other.createNewTempFileResponse_.Clone() : null;
      fiGetFileId_ = other.fiGetFileId_ != null ? other.fiGetFileId_.Clone() : null;
      fiGetFileIdViaPath_ = other.fiGetFileIdViaPath_ != null ? other.fiGetFileIdViaPath_.Clone() : null;
      ioGetMemMapFileResponse_ = other.ioGetMemMapFileResponse_ != null ? other.ioGetMemMapFileResponse_.Clone() : null;
      acknowledgeData_ = other.acknowledgeData_ != null ? other.acknowledgeData_.Clone() : null;
      oiStartData_ = other.oiStartData_ != null ? other.oiStartData_.Clone() : null;
      // The unknown-field set is copied too, so a clone writes back the same unrecognised tags
      // that the source held.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    /// <summary>
    /// Returns a new instance built by the copy constructor; it compares Equal to this one until
    /// either is changed.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ToNative Clone() {
      return new ToNative(this);
    }

    /// <summary>Field number for the "type" field.</summary>
    public const int TypeFieldNumber = 1;
    /// <summary>
    /// Invalid (0) is the default and is never written. A sender that leaves Type unset and one
    /// that sets Invalid on purpose therefore produce identical bytes, and a receiver cannot tell
    /// them apart.
    /// </summary>
    private global::oilinkmessages.ToNative.Types.Type type_ = global::oilinkmessages.ToNative.Types.Type.Invalid;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.ToNative.Types.Type Type {
      get { return type_; }
      // The setter does no check, so any integer cast to the enum, including one with no named
      // member, is stored and later written as it is.
      set {
        type_ = value;
      }
    }

    /// <summary>Field number for the "just_handle" field.</summary>
    public const int JustHandleFieldNumber = 2;
    /// <summary>
    /// Field 2 is a length-delimited submessage. The same rule holds for every payload field below:
    /// null means absent, and an absent field is left out of the encoded bytes.
    /// </summary>
    private global::oilinkmessages.JustHandle justHandle_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.JustHandle JustHandle {
      get { return justHandle_; }
      // Assigning null clears the field and removes it from Equals, GetHashCode, WriteTo and
      // CalculateSize. The assigned object is stored by reference, so later changes to it show up
      // in this message.
      set {
        justHandle_ = value;
      }
    }

    /// <summary>Field number for the "da_open_subdocument_by_id" field.</summary>
    public const int DaOpenSubdocumentByIdFieldNumber = 3;
    private global::oilinkmessages.DAOpenSubdocumentById daOpenSubdocumentById_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.DAOpenSubdocumentById DaOpenSubdocumentById {
      get { return daOpenSubdocumentById_; }
      set {
        daOpenSubdocumentById_ = value;
      }
    }

    /// <summary>Field number for the "da_save_tree_record" field.</summary>
    public const int DaSaveTreeRecordFieldNumber = 4;
    /// <summary>
    /// Nothing in this class links the Type value to which payloads are set. Several payloads may
    /// be present at once, each encoded on its own, and a payload may be present while Type is
    /// Invalid.
    /// </summary>
    private global::oilinkmessages.DASaveTreeRecord daSaveTreeRecord_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.DASaveTreeRecord DaSaveTreeRecord {
      get { return daSaveTreeRecord_; }
      set {
        daSaveTreeRecord_ = value;
      }
    }

    /// <summary>Field number for the "da_set_option" field.</summary>
    public const int DaSetOptionFieldNumber = 5;
    private global::oilinkmessages.DASetOption daSetOption_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.DASetOption DaSetOption {
      get { return daSetOption_; }
      set {
        daSetOption_ = value;
      }
    }

    /// <summary>Field number for the "ex_open_export" field.</summary>
    public const int ExOpenExportFieldNumber = 6;
    private global::oilinkmessages.EXOpenExport exOpenExport_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.EXOpenExport ExOpenExport {
      get { return exOpenExport_; }
      set {
        exOpenExport_ = value;
      }
    }

    /// <summary>Field number for the "create_new_file_response" field.</summary>
    public const int CreateNewFileResponseFieldNumber = 7;
    private global::oilinkmessages.CreateNewFileResponse createNewFileResponse_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.CreateNewFileResponse CreateNewFileResponse {
      get { return createNewFileResponse_; }
      set {
        createNewFileResponse_ = value;
      }
    }

    /// <summary>Field number for the "da_save_input_object" field.</summary>
    public const int DaSaveInputObjectFieldNumber = 8;
    private global::oilinkmessages.DASaveInputObject daSaveInputObject_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.DASaveInputObject DaSaveInputObject {
      get { return daSaveInputObject_; }
      set {
        daSaveInputObject_ = value;
      }
    }

    /// <summary>Field number for the "io_get_file_size_response" field.</summary>
    public const int IoGetFileSizeResponseFieldNumber = 9;
    private global::oilinkmessages.IOGetFileSizeResponse ioGetFileSizeResponse_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.IOGetFileSizeResponse IoGetFileSizeResponse {
      get { return ioGetFileSizeResponse_; }
      set {
        ioGetFileSizeResponse_ = value;
      }
    }

    /// <summary>Field number for the "io_data" field.</summary>
    public const int IoDataFieldNumber = 10;
    /// <summary>
    /// Like every field numbered 2 to 15, field 10 costs one tag byte, 82 = (10 &lt;&lt; 3) | 2,
    /// plus whatever ComputeMessageSize reports for its body.
    /// </summary>
    private global::oilinkmessages.IOData ioData_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.IOData IoData {
      get { return ioData_; }
      set {
        ioData_ = value;
      }
    }

    /// <summary>Field number for the "io_data_eof" field.</summary>
    public const int IoDataEofFieldNumber = 11;
    private global::oilinkmessages.IODataEof ioDataEof_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.IODataEof IoDataEof {
      get { return ioDataEof_; }
      set {
        ioDataEof_ = value;
      }
    }

    /// <summary>Field number for the "da_open_document" field.</summary>
    public const int DaOpenDocumentFieldNumber = 12;
    private global::oilinkmessages.DAOpenDocument daOpenDocument_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.DAOpenDocument DaOpenDocument {
      get { return daOpenDocument_; }
      set {
        daOpenDocument_ = value;
      }
    }

    /// <summary>Field number for the "ex_run_export" field.</summary>
    public const int ExRunExportFieldNumber = 13;
    private global::oilinkmessages.EXRunExport exRunExport_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.EXRunExport ExRunExport {
      get { return exRunExport_; }
      set {
        exRunExport_ = value;
      }
    }

    /// <summary>Field number for the "io_get_file_info_response" field.</summary>
    public const int IoGetFileInfoResponseFieldNumber = 14;
    private global::oilinkmessages.IOGetFileInfoResponse ioGetFileInfoResponse_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.IOGetFileInfoResponse IoGetFileInfoResponse {
      get { return ioGetFileInfoResponse_; }
      set {
        ioGetFileInfoResponse_ = value;
      }
    }

    /// <summary>Field number for the "da_open_tree_record" field.</summary>
    public const int DaOpenTreeRecordFieldNumber = 15;
    /// <summary>
    /// Field 15 is the last one with a one-byte tag, 122 = (15 &lt;&lt; 3) | 2. From the next field
    /// on, the tag is larger than 127 and needs two varint bytes.
    /// </summary>
    private global::oilinkmessages.DAOpenTreeRecord daOpenTreeRecord_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.DAOpenTreeRecord DaOpenTreeRecord {
      get { return daOpenTreeRecord_; }
      set {
        daOpenTreeRecord_ = value;
      }
    }

    /// <summary>Field number for the "open_file_response" field.</summary>
    public const int OpenFileResponseFieldNumber = 17;
    /// <summary>
    /// No member uses field number 16, so that number is missing from WriteTo, CalculateSize and
    /// the read switch. Input that carries field 16 ends up in _unknownFields.
    /// </summary>
    private global::oilinkmessages.OpenFileResponse openFileResponse_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.OpenFileResponse OpenFileResponse {
      get { return openFileResponse_; }
      set {
        openFileResponse_ = value;
      }
    }
    /// <summary>
    /// Field 18's tag is (18 &lt;&lt; 3) | 2 = 146. As a varint that is the two bytes 146, 1 that
    /// WriteTo emits.
    /// </summary>
    public const int ExAddKeyValuePairsFieldNumber = 18;
    private global::oilinkmessages.EXAddKeyValuePairs exAddKeyValuePairs_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.EXAddKeyValuePairs ExAddKeyValuePairs {
      get { return exAddKeyValuePairs_; }
      set {
        exAddKeyValuePairs_ = value;
      }
    }

    public const int DaOpenNextDocumentFieldNumber = 19;
    private global::oilinkmessages.DAOpenNextDocument daOpenNextDocument_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.DAOpenNextDocument DaOpenNextDocument {
      get { return daOpenNextDocument_; }
      set {
        daOpenNextDocument_ = value;
      }
    }

    public const int DaOpenDocumentObjectFieldNumber = 20;
    private global::oilinkmessages.DAOpenDocumentObject daOpenDocumentObject_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.DAOpenDocumentObject DaOpenDocumentObject {
      get { return daOpenDocumentObject_; }
      set {
        daOpenDocumentObject_ = value;
      }
    }

    public const int HiliteStampImagesFieldNumber = 21;
    private global::oilinkmessages.HiliteStampImages hiliteStampImages_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.HiliteStampImages HiliteStampImages {
      get { return hiliteStampImages_; }
      set {
        hiliteStampImages_ = value;
      }
    }

    public const int HilitesFieldNumber = 22;
    private global::oilinkmessages.Hilites hilites_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.Hilites Hilites {
      get { return hilites_; }
      set {
        hilites_ = value;
      }
    }

    public const int ExApplyHilitesFieldNumber = 23;
    private global::oilinkmessages.EXApplyHilites exApplyHilites_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.EXApplyHilites ExApplyHilites {
      get { return exApplyHilites_; }
      set {
        exApplyHilites_ = value;
      }
    }

    public const int ExRedactTextFieldNumber = 24;
    private global::oilinkmessages.EXRedactText exRedactText_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.EXRedactText ExRedactText {
      get { return exRedactText_; }
      set {
        exRedactText_ = value;
      }
    }

    public const int ExCountPagesFieldNumber = 25;
    private global::oilinkmessages.EXCountPages exCountPages_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.EXCountPages ExCountPages {
      get { return exCountPages_; }
      set {
        exCountPages_ = value;
      }
    }

    public const int NewPageCallbackResponseFieldNumber = 26;
    /// <summary>
    /// Field 26 is typed MarginText, so the bytes read for tag 210 are decoded as a MarginText.
    /// </summary>
    private global::oilinkmessages.MarginText newPageCallbackResponse_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.MarginText NewPageCallbackResponse {
      get { return newPageCallbackResponse_; }
      set {
        newPageCallbackResponse_ = value;
      }
    }

    public const int CreateNewTempFileResponseFieldNumber = 27;
    private global::oilinkmessages.CreateNewTempFileResponse createNewTempFileResponse_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.CreateNewTempFileResponse CreateNewTempFileResponse {
      get { return createNewTempFileResponse_; }
      set {
        createNewTempFileResponse_ = value;
      }
    }

    public const int FiGetFileIdFieldNumber = 28;
    private global::oilinkmessages.FIGetFileId fiGetFileId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.FIGetFileId FiGetFileId {
      get { return fiGetFileId_; }
      set {
        fiGetFileId_ = value;
      }
    }

    public const int FiGetFileIdViaPathFieldNumber = 29;
    private global::oilinkmessages.FIGetFileIdViaPath fiGetFileIdViaPath_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.FIGetFileIdViaPath FiGetFileIdViaPath {
      get { return fiGetFileIdViaPath_; }
      set {
        fiGetFileIdViaPath_ = value;
      }
    }

    public const int IoGetMemMapFileResponseFieldNumber = 30;
    private global::oilinkmessages.IOGetMemMapFileResponse ioGetMemMapFileResponse_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.IOGetMemMapFileResponse IoGetMemMapFileResponse {
      get { return ioGetMemMapFileResponse_; }
      set {
        ioGetMemMapFileResponse_ = value;
      }
    }

    public const int AcknowledgeDataFieldNumber = 31;
    private global::oilinkmessages.AcknowledgeData acknowledgeData_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.AcknowledgeData AcknowledgeData {
      get { return acknowledgeData_; }
      set {
        acknowledgeData_ = value;
      }
    }

    public const int OiStartDataFieldNumber = 32;
    /// <summary>
    /// Field 32 is the highest here. Its tag, (32 &lt;&lt; 3) | 2 = 258, passes another varint
    /// boundary, which gives the bytes 130, 2 on write and the case label 258 on read.
    /// </summary>
    private global::oilinkmessages.OIStart oiStartData_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.OIStart OiStartData {
      get { return oiStartData_; }
      set {
        oiStartData_ = value;
      }
    }

    /// <summary>
    /// Routes to the typed Equals. Any argument that is not a ToNative becomes null through the as
    /// cast and compares false.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ToNative);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ToNative other) {
      // A null argument never equals an existing instance.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      // The same reference skips the field-by-field comparison.
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // The enums are compared by value, so an unset Type and an explicit Invalid count as equal.
      if (Type != other.Type) return false;
      // object.Equals returns true when both sides are null and false when only one is; otherwise
      // it calls the submessage's own Equals. That way both presence and content are compared.
      if (!object.Equals(JustHandle, other.JustHandle)) return false;
      if (!object.Equals(DaOpenSubdocumentById, other.DaOpenSubdocumentById)) return false;
      if (!object.Equals(DaSaveTreeRecord, other.DaSaveTreeRecord)) return false;
      if (!object.Equals(DaSetOption, other.DaSetOption)) return false;
      if (!object.Equals(ExOpenExport, other.ExOpenExport)) return false;
      if (!object.Equals(CreateNewFileResponse, other.CreateNewFileResponse)) return false;
      if (!object.Equals(DaSaveInputObject, other.DaSaveInputObject)) return false;
      if (!object.Equals(IoGetFileSizeResponse, other.IoGetFileSizeResponse)) return false;
      if (!object.Equals(IoData, other.IoData)) return false;
      if (!object.Equals(IoDataEof, other.IoDataEof)) return false;
      if (!object.Equals(DaOpenDocument, other.DaOpenDocument)) return false;
      if (!object.Equals(ExRunExport, other.ExRunExport)) return false;
      if (!object.Equals(IoGetFileInfoResponse, other.IoGetFileInfoResponse)) return false;
      if (!object.Equals(DaOpenTreeRecord, other.DaOpenTreeRecord)) return false;
      if (!object.Equals(OpenFileResponse, other.OpenFileResponse)) return false;
      if (!object.Equals(ExAddKeyValuePairs, other.ExAddKeyValuePairs)) return false;
      if (!object.Equals(DaOpenNextDocument, other.DaOpenNextDocument)) return false;
      if (!object.Equals(DaOpenDocumentObject, other.DaOpenDocumentObject)) return false;
      if (!object.Equals(HiliteStampImages, other.HiliteStampImages)) return false;
      if (!object.Equals(Hilites, other.Hilites)) return false;
      if (!object.Equals(ExApplyHilites, other.ExApplyHilites)) return false;
      if (!object.Equals(ExRedactText, other.ExRedactText)) return false;
      if (!object.Equals(ExCountPages, other.ExCountPages)) return false;
      if (!object.Equals(NewPageCallbackResponse, other.NewPageCallbackResponse)) return false;
      if (!object.Equals(CreateNewTempFileResponse, other.CreateNewTempFileResponse)) return false;
      if (!object.Equals(FiGetFileId, other.FiGetFileId)) return false;
      if (!object.Equals(FiGetFileIdViaPath, other.FiGetFileIdViaPath)) return false;
      if (!object.Equals(IoGetMemMapFileResponse, other.IoGetMemMapFileResponse)) return false;
      if (!object.Equals(AcknowledgeData, other.AcknowledgeData)) return false;
      if (!object.Equals(OiStartData, other.OiStartData)) return false;
      // Unknown fields count as well: two messages with identical known fields still differ if
      // only one of them carried an unrecognised tag.
      return Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Combines the same fields that Equals compares, so equal messages get equal hashes. Absent
    /// payloads and an Invalid Type add nothing.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // The seed is 1, so a message with nothing set and no unknown fields hashes to 1.
      int hash = 1;
      // Skipping Invalid keeps the hash of an unset Type the same as that of an explicit Invalid,
      // which matches Equals.
      if (Type != global::oilinkmessages.ToNative.Types.Type.Invalid) hash ^= Type.GetHashCode();
      // Each present payload folds its own hash in by XOR. XOR does not depend on order, so the
      // order of these lines does not change the result.
      if (justHandle_ != null) hash ^= JustHandle.GetHashCode();
      if (daOpenSubdocumentById_ != null) hash ^= DaOpenSubdocumentById.GetHashCode();
      if (daSaveTreeRecord_ != null) hash ^= DaSaveTreeRecord.GetHashCode();
      if (daSetOption_ != null) hash ^= DaSetOption.GetHashCode();
      if (exOpenExport_ != null) hash ^= ExOpenExport.GetHashCode();
      if (createNewFileResponse_ != null) hash ^= CreateNewFileResponse.GetHashCode();
      if (daSaveInputObject_ != null) hash ^= DaSaveInputObject.GetHashCode();
      if (ioGetFileSizeResponse_ != null) hash ^= IoGetFileSizeResponse.GetHashCode();
      if (ioData_ != null) hash ^= IoData.GetHashCode();
      if (ioDataEof_ != null) hash ^= IoDataEof.GetHashCode();
      if (daOpenDocument_ != null) hash ^= DaOpenDocument.GetHashCode();
      if (exRunExport_ != null) hash ^= ExRunExport.GetHashCode();
      if (ioGetFileInfoResponse_ != null) hash ^= IoGetFileInfoResponse.GetHashCode();
      if (daOpenTreeRecord_ != null) hash ^= DaOpenTreeRecord.GetHashCode();
      if (openFileResponse_ != null) hash ^= OpenFileResponse.GetHashCode();
      if (exAddKeyValuePairs_ != null) hash ^= ExAddKeyValuePairs.GetHashCode();
      if (daOpenNextDocument_ != null) hash ^= DaOpenNextDocument.GetHashCode();
      if (daOpenDocumentObject_ != null) hash ^= DaOpenDocumentObject.GetHashCode();
      if (hiliteStampImages_ != null) hash ^= HiliteStampImages.GetHashCode();
      if (hilites_ != null) hash ^= Hilites.GetHashCode();
      if (exApplyHilites_ != null) hash ^= ExApplyHilites.GetHashCode();
      if (exRedactText_ != null) hash ^= ExRedactText.GetHashCode();
      if (exCountPages_ != null) hash ^= ExCountPages.GetHashCode();
      if (newPageCallbackResponse_ != null) hash ^= NewPageCallbackResponse.GetHashCode();
      if (createNewTempFileResponse_ != null) hash ^= CreateNewTempFileResponse.GetHashCode();
      if (fiGetFileId_ != null) hash ^= FiGetFileId.GetHashCode();
      if (fiGetFileIdViaPath_ != null) hash ^= FiGetFileIdViaPath.GetHashCode();
      if (ioGetMemMapFileResponse_ != null) hash ^= IoGetMemMapFileResponse.GetHashCode();
      if (acknowledgeData_ != null) hash ^= AcknowledgeData.GetHashCode();
      if (oiStartData_ != null) hash ^= OiStartData.GetHashCode();
      // Unknown fields join the hash only when some were read, which matches the comparison at the
      // end of Equals.
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    /// <summary>
    /// Renders the message as JSON through JsonFormatter.ToDiagnosticString, readable in logs; the
    /// binary wire form comes from WriteTo.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    /// <summary>
    /// Writes fields in ascending field-number order, each as a fixed tag followed by its value,
    /// and then appends any unknown fields. Absent fields write nothing. The tag bytes here and the
    /// size terms in CalculateSize must agree field by field.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // A default Type is left out, so a decoder that finds no tag 8 reads Type as Invalid.
      if (Type != global::oilinkmessages.ToNative.Types.Type.Invalid) {
        // Tag 8 is field 1 with wire type 0, a varint: (1 << 3) | 0.
        output.WriteRawTag(8);
        output.WriteEnum((int) Type);
      }
      // Tag 18 is field 2 with wire type 2 (length-delimited); WriteMessage writes the
      // submessage's length and then its bytes.
      if (justHandle_ != null) {
        output.WriteRawTag(18);
        output.WriteMessage(JustHandle);
      }
      if (daOpenSubdocumentById_ != null) {
        output.WriteRawTag(26);
        output.WriteMessage(DaOpenSubdocumentById);
      }
      if (daSaveTreeRecord_ != null) {
        output.WriteRawTag(34);
        output.WriteMessage(DaSaveTreeRecord);
      }
      if (daSetOption_ != null) {
        output.WriteRawTag(42);
        output.WriteMessage(DaSetOption);
      }
      if (exOpenExport_ != null) {
        output.WriteRawTag(50);
        output.WriteMessage(ExOpenExport);
      }
      if (createNewFileResponse_ != null) {
        output.WriteRawTag(58);
        output.WriteMessage(CreateNewFileResponse);
      }
      if (daSaveInputObject_ != null) {
        output.WriteRawTag(66);
        output.WriteMessage(DaSaveInputObject);
      }
      if (ioGetFileSizeResponse_ != null) {
        output.WriteRawTag(74);
        output.WriteMessage(IoGetFileSizeResponse);
      }
      if (ioData_ != null) {
        output.WriteRawTag(82);
        output.WriteMessage(IoData);
      }
      if (ioDataEof_ != null) {
        output.WriteRawTag(90);
        output.WriteMessage(IoDataEof);
      }
      if (daOpenDocument_ != null) {
        output.WriteRawTag(98);
        output.WriteMessage(DaOpenDocument);
      }
      if (exRunExport_ != null) {
        output.WriteRawTag(106);
        output.WriteMessage(ExRunExport);
      }
      if (ioGetFileInfoResponse_ != null) {
        output.WriteRawTag(114);
        output.WriteMessage(IoGetFileInfoResponse);
      }
      if (daOpenTreeRecord_ != null) {
        output.WriteRawTag(122);
        output.WriteMessage(DaOpenTreeRecord);
      }
      // Field 17's tag, (17 << 3) | 2 = 138, needs two varint bytes. Its low seven bits, 10, plus
      // the continuation bit give 138, and 138 >> 7 gives the second byte, 1.
      if (openFileResponse_ != null) {
        output.WriteRawTag(138, 1);
        output.WriteMessage(OpenFileResponse);
      }
      if (exAddKeyValuePairs_ != null) {
        output.WriteRawTag(146, 1);
        output.WriteMessage(ExAddKeyValuePairs);
      }
      if (daOpenNextDocument_ != null) {
        output.WriteRawTag(154, 1);
        output.WriteMessage(DaOpenNextDocument);
      }
      if (daOpenDocumentObject_ != null) {
        output.WriteRawTag(162, 1);
        output.WriteMessage(DaOpenDocumentObject);
      }
      if (hiliteStampImages_ != null) {
        output.WriteRawTag(170, 1);
        output.WriteMessage(HiliteStampImages);
      }
      if (hilites_ != null) {
        output.WriteRawTag(178, 1);
        output.WriteMessage(Hilites);
      }
      if (exApplyHilites_ != null) {
        output.WriteRawTag(186, 1);
        output.WriteMessage(ExApplyHilites);
      }
      if (exRedactText_ != null) {
        output.WriteRawTag(194, 1);
        output.WriteMessage(ExRedactText);
      }
      if (exCountPages_ != null) {
        output.WriteRawTag(202, 1);
        output.WriteMessage(ExCountPages);
      }
      if (newPageCallbackResponse_ != null) {
        output.WriteRawTag(210, 1);
        output.WriteMessage(NewPageCallbackResponse);
      }
      if (createNewTempFileResponse_ != null) {
        output.WriteRawTag(218, 1);
        output.WriteMessage(CreateNewTempFileResponse);
      }
      if (fiGetFileId_ != null) {
        output.WriteRawTag(226, 1);
        output.WriteMessage(FiGetFileId);
      }
      if (fiGetFileIdViaPath_ != null) {
        output.WriteRawTag(234, 1);
        output.WriteMessage(FiGetFileIdViaPath);
      }
      if (ioGetMemMapFileResponse_ != null) {
        output.WriteRawTag(242, 1);
        output.WriteMessage(IoGetMemMapFileResponse);
      }
      if (acknowledgeData_ != null) {
        output.WriteRawTag(250, 1);
        output.WriteMessage(AcknowledgeData);
      }
      // Field 32's tag 258 splits into 258 & 127 = 2 with the continuation bit set, which is 130,
      // followed by 258 >> 7 = 2.
      if (oiStartData_ != null) {
        output.WriteRawTag(130, 2);
        output.WriteMessage(OiStartData);
      }
      // Unknown fields come last, after every known field, in the form in which they were read.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    /// <summary>
    /// Returns the exact number of bytes WriteTo will produce, adding up the tag length and encoded
    /// value length of each present field.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Stays zero for a message with nothing set, which matches the empty output of WriteTo.
      int size = 0;
      if (Type != global::oilinkmessages.ToNative.Types.Type.Invalid) {
        // One tag byte plus the varint length of the enum value. For Exit (20) that is 1 + 1 = 2
        // bytes; every named member is below 128 and so fits one value byte.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Type);
      }
      if (justHandle_ != null) {
        // ComputeMessageSize includes the length prefix. A JustHandle whose body is 3 bytes costs
        // 1 tag byte, 1 length byte and 3 body bytes, 5 in all.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(JustHandle);
      }
      if (daOpenSubdocumentById_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(DaOpenSubdocumentById);
      }
      if (daSaveTreeRecord_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(DaSaveTreeRecord);
      }
      if (daSetOption_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(DaSetOption);
      }
      if (exOpenExport_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ExOpenExport);
      }
      if (createNewFileResponse_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(CreateNewFileResponse);
      }
      if (daSaveInputObject_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(DaSaveInputObject);
      }
      if (ioGetFileSizeResponse_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(IoGetFileSizeResponse);
      }
      if (ioData_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(IoData);
      }
      if (ioDataEof_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(IoDataEof);
      }
      if (daOpenDocument_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(DaOpenDocument);
      }
      if (exRunExport_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ExRunExport);
      }
      if (ioGetFileInfoResponse_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(IoGetFileInfoResponse);
      }
      if (daOpenTreeRecord_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(DaOpenTreeRecord);
      }
      if (openFileResponse_ != null) {
        // Two tag bytes from field 17 on, matching the two-byte WriteRawTag calls in WriteTo.
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(OpenFileResponse);
      }
      if (exAddKeyValuePairs_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(ExAddKeyValuePairs);
      }
      if (daOpenNextDocument_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(DaOpenNextDocument);
      }
      if (daOpenDocumentObject_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(DaOpenDocumentObject);
      }
      if (hiliteStampImages_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(HiliteStampImages);
      }
      if (hilites_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(Hilites);
      }
      if (exApplyHilites_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(ExApplyHilites);
      }
      if (exRedactText_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(ExRedactText);
      }
      if (exCountPages_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(ExCountPages);
      }
      if (newPageCallbackResponse_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(NewPageCallbackResponse);
      }
      if (createNewTempFileResponse_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(CreateNewTempFileResponse);
      }
      if (fiGetFileId_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(FiGetFileId);
      }
      if (fiGetFileIdViaPath_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(FiGetFileIdViaPath);
      }
      if (ioGetMemMapFileResponse_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(IoGetMemMapFileResponse);
      }
      if (acknowledgeData_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(AcknowledgeData);
      }
      if (oiStartData_ != null) {
        // Field 32 also takes two tag bytes, 130 and 2, so the constant stays 2 even though the
        // tag value passes 256.
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(OiStartData);
      }
      // Unknown fields add their own encoded size, which matches what _unknownFields.WriteTo
      // appends.
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Merges another message into this one in place. A non-default Type overwrites this one,
    /// present payloads are merged recursively, and absent ones leave this message's values as they
    /// were.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ToNative other) {
      // Merging null does nothing rather than throwing.
      if (other == null) {
        return;
      }
      // An Invalid Type in the source cannot reset this message's Type; only a non-zero value
      // replaces it.
      if (other.Type != global::oilinkmessages.ToNative.Types.Type.Invalid) {
        Type = other.Type;
      }
      // A payload present in the source is merged into this message's payload, not assigned.
      // Fields already set here stay unless the source sets them too.
      if (other.justHandle_ != null) {
        // An empty target is created first and filled by MergeFrom, so the source's object is not
        // stored here by reference.
        if (justHandle_ == null) {
          JustHandle = new global::oilinkmessages.JustHandle();
        }
        JustHandle.MergeFrom(other.JustHandle);
      }
      if (other.daOpenSubdocumentById_ != null) {
        if (daOpenSubdocumentById_ == null) {
          DaOpenSubdocumentById = new global::oilinkmessages.DAOpenSubdocumentById();
        }
        DaOpenSubdocumentById.MergeFrom(other.DaOpenSubdocumentById);
      }
      if (other.daSaveTreeRecord_ != null) {
        if (daSaveTreeRecord_ == null) {
          DaSaveTreeRecord = new global::oilinkmessages.DASaveTreeRecord();
        }
        DaSaveTreeRecord.MergeFrom(other.DaSaveTreeRecord);
      }
      if (other.daSetOption_ != null) {
        if (daSetOption_ == null) {
          DaSetOption = new global::oilinkmessages.DASetOption();
        }
        DaSetOption.MergeFrom(other.DaSetOption);
      }
      if (other.exOpenExport_ != null) {
        if (exOpenExport_ == null) {
          ExOpenExport = new global::oilinkmessages.EXOpenExport();
        }
        ExOpenExport.MergeFrom(other.ExOpenExport);
      }
      if (other.createNewFileResponse_ != null) {
        if (createNewFileResponse_ == null) {
          CreateNewFileResponse = new global::oilinkmessages.CreateNewFileResponse();
        }
        CreateNewFileResponse.MergeFrom(other.CreateNewFileResponse);
      }
      if (other.daSaveInputObject_ != null) {
        if (daSaveInputObject_ == null) {
          DaSaveInputObject = new global::oilinkmessages.DASaveInputObject();
        }
        DaSaveInputObject.MergeFrom(other.DaSaveInputObject);
      }
      if (other.ioGetFileSizeResponse_ != null) {
        if (ioGetFileSizeResponse_ == null) {
          IoGetFileSizeResponse = new global::oilinkmessages.IOGetFileSizeResponse();
        }
        IoGetFileSizeResponse.MergeFrom(other.IoGetFileSizeResponse);
      }
      if (other.ioData_ != null) {
        if (ioData_ == null) {
          IoData = new global::oilinkmessages.IOData();
        }
        IoData.MergeFrom(other.IoData);
      }
      if (other.ioDataEof_ != null) {
        if (ioDataEof_ == null) {
          IoDataEof = new global::oilinkmessages.IODataEof();
        }
        IoDataEof.MergeFrom(other.IoDataEof);
      }
      if (other.daOpenDocument_ != null) {
        if (daOpenDocument_ == null) {
          DaOpenDocument = new global::oilinkmessages.DAOpenDocument();
        }
        DaOpenDocument.MergeFrom(other.DaOpenDocument);
      }
      if (other.exRunExport_ != null) {
        if (exRunExport_ == null) {
          ExRunExport = new global::oilinkmessages.EXRunExport();
        }
        ExRunExport.MergeFrom(other.ExRunExport);
      }
      if (other.ioGetFileInfoResponse_ != null) {
        if (ioGetFileInfoResponse_ == null) {
          IoGetFileInfoResponse = new global::oilinkmessages.IOGetFileInfoResponse();
        }
        IoGetFileInfoResponse.MergeFrom(other.IoGetFileInfoResponse);
      }
      if (other.daOpenTreeRecord_ != null) {
        if (daOpenTreeRecord_ == null) {
          DaOpenTreeRecord = new global::oilinkmessages.DAOpenTreeRecord();
        }
        DaOpenTreeRecord.MergeFrom(other.DaOpenTreeRecord);
      }
      if (other.openFileResponse_ != null) {
        if (openFileResponse_ == null) {
          OpenFileResponse = new global::oilinkmessages.OpenFileResponse();
        }
        OpenFileResponse.MergeFrom(other.OpenFileResponse);
      }
      if (other.exAddKeyValuePairs_ != null) {
        if (exAddKeyValuePairs_ == null) {
          ExAddKeyValuePairs = new global::oilinkmessages.EXAddKeyValuePairs();
        }
        ExAddKeyValuePairs.MergeFrom(other.ExAddKeyValuePairs);
      }
      if (other.daOpenNextDocument_ != null) {
        if (daOpenNextDocument_ == null) {
          DaOpenNextDocument = new global::oilinkmessages.DAOpenNextDocument();
        }
        DaOpenNextDocument.MergeFrom(other.DaOpenNextDocument);
      }
      if (other.daOpenDocumentObject_ != null) {
        if (daOpenDocumentObject_ == null) {
          DaOpenDocumentObject = new global::oilinkmessages.DAOpenDocumentObject();
        }
        DaOpenDocumentObject.MergeFrom(other.DaOpenDocumentObject);
      }
      if (other.hiliteStampImages_ != null) {
        if (hiliteStampImages_ == null) {
          HiliteStampImages = new global::oilinkmessages.HiliteStampImages();
        }
        HiliteStampImages.MergeFrom(other.HiliteStampImages);
      }
      if (other.hilites_ != null) {
        if (hilites_ == null) {
          Hilites = new global::oilinkmessages.Hilites();
        }
        Hilites.MergeFrom(other.Hilites);
      }
      if (other.exApplyHilites_ != null) {
        if (exApplyHilites_ == null) {
          ExApplyHilites = new global::oilinkmessages.EXApplyHilites();
        }
        ExApplyHilites.MergeFrom(other.ExApplyHilites);
      }
      if (other.exRedactText_ != null) {
        if (exRedactText_ == null) {
          ExRedactText = new global::oilinkmessages.EXRedactText();
        }
        ExRedactText.MergeFrom(other.ExRedactText);
      }
      if (other.exCountPages_ != null) {
        if (exCountPages_ == null) {
          ExCountPages = new global::oilinkmessages.EXCountPages();
        }
        ExCountPages.MergeFrom(other.ExCountPages);
      }
      // Field 26 merges as a MarginText, the declared type of NewPageCallbackResponse.
      if (other.newPageCallbackResponse_ != null) {
        if (newPageCallbackResponse_ == null) {
          NewPageCallbackResponse = new global::oilinkmessages.MarginText();
        }
        NewPageCallbackResponse.MergeFrom(other.NewPageCallbackResponse);
      }
      if (other.createNewTempFileResponse_ != null) {
        if (createNewTempFileResponse_ == null) {
          CreateNewTempFileResponse = new global::oilinkmessages.CreateNewTempFileResponse();
        }
        CreateNewTempFileResponse.MergeFrom(other.CreateNewTempFileResponse);
      }
      if (other.fiGetFileId_ != null) {
        if (fiGetFileId_ == null) {
          FiGetFileId = new global::oilinkmessages.FIGetFileId();
        }
        FiGetFileId.MergeFrom(other.FiGetFileId);
      }
      if (other.fiGetFileIdViaPath_ != null) {
        if (fiGetFileIdViaPath_ == null) {
          FiGetFileIdViaPath = new global::oilinkmessages.FIGetFileIdViaPath();
        }
        FiGetFileIdViaPath.MergeFrom(other.FiGetFileIdViaPath);
      }
      if (other.ioGetMemMapFileResponse_ != null) {
        if (ioGetMemMapFileResponse_ == null) {
          IoGetMemMapFileResponse = new global::oilinkmessages.IOGetMemMapFileResponse();
        }
        IoGetMemMapFileResponse.MergeFrom(other.IoGetMemMapFileResponse);
      }
      if (other.acknowledgeData_ != null) {
        if (acknowledgeData_ == null) {
          AcknowledgeData = new global::oilinkmessages.AcknowledgeData();
        }
        AcknowledgeData.MergeFrom(other.AcknowledgeData);
      }
      if (other.oiStartData_ != null) {
        if (oiStartData_ == null) {
          OiStartData = new global::oilinkmessages.OIStart();
        }
        OiStartData.MergeFrom(other.OiStartData);
      }
      // Unknown fields from both sides are combined, so the unrecognised tags of either side are
      // kept.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Reads tags until ReadTag returns 0 at the end of input and routes each one to its field.
    /// Parser calls it on a new instance, and calling it again on a filled message layers more
    /// bytes on top.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // Zero is never a valid field tag, so it also serves as the end marker for this loop.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          // The default branch comes first, but C# switch matching does not depend on order; it
          // catches every tag not listed below.
          default:
            // Unrecognised tags are stored rather than dropped. That includes a known field sent
            // with another wire type: field 1 sent length-delimited arrives as tag 10, not 8, and
            // lands here.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          // Tag 8 is field 1, read as a varint.
          case 8: {
            // ReadEnum returns an int, and the cast accepts values with no named member, so a
            // value outside the list below is kept as a bare number.
            Type = (global::oilinkmessages.ToNative.Types.Type) input.ReadEnum();
            break;
          }
          // Tag 18 is field 2, length-delimited.
          case 18: {
            // Because an existing instance is reused, a second tag 18 in the same input merges
            // into the first payload rather than replacing it. A repeated tag 8, by contrast,
            // keeps only the last Type.
            if (justHandle_ == null) {
              JustHandle = new global::oilinkmessages.JustHandle();
            }
            input.ReadMessage(JustHandle);
            break;
          }
          case 26: {
            if (daOpenSubdocumentById_ == null) {
              DaOpenSubdocumentById = new global::oilinkmessages.DAOpenSubdocumentById();
            }
            input.ReadMessage(DaOpenSubdocumentById);
            break;
          }
          case 34: {
            if (daSaveTreeRecord_ == null) {
              DaSaveTreeRecord = new global::oilinkmessages.DASaveTreeRecord();
            }
            input.ReadMessage(DaSaveTreeRecord);
            break;
          }
          case 42: {
            if (daSetOption_ == null) {
              DaSetOption = new global::oilinkmessages.DASetOption();
            }
            input.ReadMessage(DaSetOption);
            break;
          }
          case 50: {
            if (exOpenExport_ == null) {
              ExOpenExport = new global::oilinkmessages.EXOpenExport();
            }
            input.ReadMessage(ExOpenExport);
            break;
          }
          case 58: {
            if (createNewFileResponse_ == null) {
              CreateNewFileResponse = new global::oilinkmessages.CreateNewFileResponse();
            }
            input.ReadMessage(CreateNewFileResponse);
            break;
          }
          case 66: {
            if (daSaveInputObject_ == null) {
              DaSaveInputObject = new global::oilinkmessages.DASaveInputObject();
            }
            input.ReadMessage(DaSaveInputObject);
            break;
          }
          case 74: {
            if (ioGetFileSizeResponse_ == null) {
              IoGetFileSizeResponse = new global::oilinkmessages.IOGetFileSizeResponse();
            }
            input.ReadMessage(IoGetFileSizeResponse);
            break;
          }
          case 82: {
            if (ioData_ == null) {
              IoData = new global::oilinkmessages.IOData();
            }
            input.ReadMessage(IoData);
            break;
          }
          case 90: {
            if (ioDataEof_ == null) {
              IoDataEof = new global::oilinkmessages.IODataEof();
            }
            input.ReadMessage(IoDataEof);
            break;
          }
          case 98: {
            if (daOpenDocument_ == null) {
              DaOpenDocument = new global::oilinkmessages.DAOpenDocument();
            }
            input.ReadMessage(DaOpenDocument);
            break;
          }
          case 106: {
            if (exRunExport_ == null) {
              ExRunExport = new global::oilinkmessages.EXRunExport();
            }
            input.ReadMessage(ExRunExport);
            break;
          }
          case 114: {
            if (ioGetFileInfoResponse_ == null) {
              IoGetFileInfoResponse = new global::oilinkmessages.IOGetFileInfoResponse();
            }
            input.ReadMessage(IoGetFileInfoResponse);
            break;
          }
          case 122: {
            if (daOpenTreeRecord_ == null) {
              DaOpenTreeRecord = new global::oilinkmessages.DAOpenTreeRecord();
            }
            input.ReadMessage(DaOpenTreeRecord);
            break;
          }
          // ReadTag decodes the bytes 138, 1 back to 10 + 1 * 128 = 138, so the case label is the
          // decoded tag, not the first byte on the wire.
          case 138: {
            if (openFileResponse_ == null) {
              OpenFileResponse = new global::oilinkmessages.OpenFileResponse();
            }
            input.ReadMessage(OpenFileResponse);
            break;
          }
          case 146: {
            if (exAddKeyValuePairs_ == null) {
              ExAddKeyValuePairs = new global::oilinkmessages.EXAddKeyValuePairs();
            }
            input.ReadMessage(ExAddKeyValuePairs);
            break;
          }
          case 154: {
            if (daOpenNextDocument_ == null) {
              DaOpenNextDocument = new global::oilinkmessages.DAOpenNextDocument();
            }
            input.ReadMessage(DaOpenNextDocument);
            break;
          }
          case 162: {
            if (daOpenDocumentObject_ == null) {
              DaOpenDocumentObject = new global::oilinkmessages.DAOpenDocumentObject();
            }
            input.ReadMessage(DaOpenDocumentObject);
            break;
          }
          case 170: {
            if (hiliteStampImages_ == null) {
              HiliteStampImages = new global::oilinkmessages.HiliteStampImages();
            }
            input.ReadMessage(HiliteStampImages);
            break;
          }
          case 178: {
            if (hilites_ == null) {
              Hilites = new global::oilinkmessages.Hilites();
            }
            input.ReadMessage(Hilites);
            break;
          }
          case 186: {
            if (exApplyHilites_ == null) {
              ExApplyHilites = new global::oilinkmessages.EXApplyHilites();
            }
            input.ReadMessage(ExApplyHilites);
            break;
          }
          case 194: {
            if (exRedactText_ == null) {
              ExRedactText = new global::oilinkmessages.EXRedactText();
            }
            input.ReadMessage(ExRedactText);
            break;
          }
          case 202: {
            if (exCountPages_ == null) {
              ExCountPages = new global::oilinkmessages.EXCountPages();
            }
            input.ReadMessage(ExCountPages);
            break;
          }
          // Tag 210 is field 26; its payload is read into a MarginText.
          case 210: {
            if (newPageCallbackResponse_ == null) {
              NewPageCallbackResponse = new global::oilinkmessages.MarginText();
            }
            input.ReadMessage(NewPageCallbackResponse);
            break;
          }
          case 218: {
            if (createNewTempFileResponse_ == null) {
              CreateNewTempFileResponse = new global::oilinkmessages.CreateNewTempFileResponse();
            }
            input.ReadMessage(CreateNewTempFileResponse);
            break;
          }
          case 226: {
            if (fiGetFileId_ == null) {
              FiGetFileId = new global::oilinkmessages.FIGetFileId();
            }
            input.ReadMessage(FiGetFileId);
            break;
          }
          case 234: {
            if (fiGetFileIdViaPath_ == null) {
              FiGetFileIdViaPath = new global::oilinkmessages.FIGetFileIdViaPath();
            }
            input.ReadMessage(FiGetFileIdViaPath);
            break;
          }
          case 242: {
            if (ioGetMemMapFileResponse_ == null) {
              IoGetMemMapFileResponse = new global::oilinkmessages.IOGetMemMapFileResponse();
            }
            input.ReadMessage(IoGetMemMapFileResponse);
            break;
          }
          case 250: {
            if (acknowledgeData_ == null) {
              AcknowledgeData = new global::oilinkmessages.AcknowledgeData();
            }
            input.ReadMessage(AcknowledgeData);
            break;
          }
          // Tag 258 is field 32, decoded from the bytes 130, 2 as 2 + 2 * 128.
          case 258: {
            if (oiStartData_ == null) {
              OiStartData = new global::oilinkmessages.OIStart();
            }
            input.ReadMessage(OiStartData);
            break;
          }
        }
      }
    }

    #region Nested types
    /// <summary>Container for nested types declared in the ToNative message type.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static class Types {
      /// <summary>
      /// Values of the Type field. Each OriginalName attribute records the spelling that reflection
      /// and JSON formatting use, while the number is what goes on the wire.
      /// </summary>
      public enum Type {
        /// <summary>
        /// Zero is the default and counts as unset: WriteTo skips it, CalculateSize adds nothing
        /// for it, and MergeFrom(ToNative) does not copy it.
        /// </summary>
        [pbr::OriginalName("INVALID")] Invalid = 0,
        [pbr::OriginalName("READY")] Ready = 1,
        [pbr::OriginalName("CAOPENCONTENT")] Caopencontent = 2,
        [pbr::OriginalName("CACLOSECONTENT")] Caclosecontent = 3,
        [pbr::OriginalName("CAREADFIRST")] Careadfirst = 4,
        [pbr::OriginalName("CAREADNEXT")] Careadnext = 5,
        [pbr::OriginalName("DAOPENDOCUMENT")] Daopendocument = 6,
        [pbr::OriginalName("DACLOSEDOCUMENT")] Daclosedocument = 7,
        [pbr::OriginalName("DAGETFILEID")] Dagetfileid = 8,
        [pbr::OriginalName("DAGETTREE")] Dagettree = 9,
        [pbr::OriginalName("DAOPENSUBDOCUMENTBYID")] Daopensubdocumentbyid = 10,
        [pbr::OriginalName("DASAVEINPUTOBJECT")] Dasaveinputobject = 11,
        [pbr::OriginalName("DASAVETREERECORD")] Dasavetreerecord = 12,
        [pbr::OriginalName("DASETOPTION")] Dasetoption = 13,
        [pbr::OriginalName("EXOPENEXPORT")] Exopenexport = 14,
        [pbr::OriginalName("EXCLOSEEXPORT")] Excloseexport = 15,
        [pbr::OriginalName("EXRUNEXPORT")] Exrunexport = 16,
        [pbr::OriginalName("CREATENEWFILERESPONSE")] Createnewfileresponse = 17,
        [pbr::OriginalName("IODATA")] Iodata = 18,
        [pbr::OriginalName("IODATAEOF")] Iodataeof = 19,
        [pbr::OriginalName("EXIT")] Exit = 20,
        [pbr::OriginalName("IOGETFILESIZERESPONSE")] Iogetfilesizeresponse = 21,
        [pbr::OriginalName("IOWRITEBYTESRESPONSE")] Iowritebytesresponse = 22,
        [pbr::OriginalName("IOGETFILEINFORESPONSE")] Iogetfileinforesponse = 23,
        [pbr::OriginalName("DAOPENTREERECORD")] Daopentreerecord = 24,
        [pbr::OriginalName("DACLOSETREERECORD")] Daclosetreerecord = 25,
        /// <summary>
        /// No member takes the value 26. A received 26 still casts into this enum, as an unnamed
        /// value.
        /// </summary>
        [pbr::OriginalName("OPENFILERESPONSE")] Openfileresponse = 27,
        [pbr::OriginalName("EXADDKEYVALUEPAIRS")] Exaddkeyvaluepairs = 28,
        [pbr::OriginalName("DAOPENNEXTDOCUMENT")] Daopennextdocument = 29,
        [pbr::OriginalName("DAOPENDOCUMENTOBJECT")] Daopendocumentobject = 30,
        [pbr::OriginalName("DAGETOBJECTINFO")] Dagetobjectinfo = 31,
        [pbr::OriginalName("SETHILITESTAMPIMAGES")] Sethilitestampimages = 32,
        [pbr::OriginalName("SETHILITES")] Sethilites = 33,
        [pbr::OriginalName("EXAPPLYHILITES")] Exapplyhilites = 34,
        [pbr::OriginalName("EXREDACTTEXT")] Exredacttext = 35,
        [pbr::OriginalName("EXCOUNTPAGES")] Excountpages = 36,
        [pbr::OriginalName("NEWPAGECALLBACKRESPONSE")] Newpagecallbackresponse = 37,
        [pbr::OriginalName("CREATENEWTEMPFILERESPONSE")] Createnewtempfileresponse = 38,
        [pbr::OriginalName("COREVERSIONINFO")] Coreversioninfo = 39,
        [pbr::OriginalName("FIGETFILEID")] Figetfileid = 40,
        [pbr::OriginalName("FIGETFILEIDVIAPATH")] Figetfileidviapath = 41,
        [pbr::OriginalName("IOGETMEMMAPFILERESPONSE")] Iogetmemmapfileresponse = 42,
        [pbr::OriginalName("ACKNOWLEDGE")] Acknowledge = 43,
        [pbr::OriginalName("STARTING")] Starting = 44,
        [pbr::OriginalName("PROTOFILEVERSIONINFO")] Protofileversioninfo = 45,
        /// <summary>
        /// The highest named value is 46. Any value from 0 to 127 encodes as a single varint byte,
        /// so each named member takes one value byte after its tag.
        /// </summary>
        [pbr::OriginalName("GETTOGGLESLIST")] Gettoggleslist = 46,
      }

    }
    #endregion

  }

  #endregion Designer generated code
}
