/*
 * Defines three message classes for the Google.Protobuf runtime. One carries a log entry (level,
 * text, source file, function and line), one carries a pulse count, and one carries a named metric
 * whose value sits in one of several typed slots alongside a type tag. All three follow the same
 * path: setters store values, CalculateSize and WriteTo emit only fields that differ from their
 * default, and MergeFrom(CodedInputStream) reads tagged fields until the stream ends. Tags a class
 * does not know are parked in an unknown-field set and written back out after the known fields.
 * Equality, hashing and cloning cover that set as well as the declared fields.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace oilinkmessages {

  #region Messages
  public sealed class LogMessageInfo : pb::IMessage<LogMessageInfo> {
    /// <summary>
    /// Shared parser whose factory yields an empty instance; parsing creates one and fills it
    /// through MergeFrom(CodedInputStream).
    /// </summary>
    private static readonly pb::MessageParser<LogMessageInfo> _parser = new pb::MessageParser<LogMessageInfo>(() => new LogMessageInfo());
    /// <summary>
    /// Stays null until a tag outside the five known ones is read or merged in. Every method that
    /// touches it either checks for null or hands it to UnknownFieldSet helpers that accept null.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<LogMessageInfo> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks up entry 63 of the message list held by the reflection descriptor. The index must
      // match this message's position in that list, or reflection and JSON formatting would
      // describe the wrong type.
      get { return global::oilinkmessages.OILinkMessagesReflection.Descriptor.MessageTypes[63]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    #region Nested types
    /// <summary>Container for nested types declared in the LogMessageInfo message type.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static class Types {
      /// <summary>
      /// Severity levels for MsgLogLevel. LlVerbose, at 0, is the default value and is never
      /// written to the wire. A number read from input that matches no member is still stored,
      /// because the value is cast straight from an int.
      /// </summary>
      public enum LogLevel {
        [pbr::OriginalName("LL_VERBOSE")] LlVerbose = 0,
        [pbr::OriginalName("LL_DEBUG")] LlDebug = 1,
        [pbr::OriginalName("LL_INFO")] LlInfo = 2,
        [pbr::OriginalName("LL_WARNING")] LlWarning = 3,
        [pbr::OriginalName("LL_ERROR")] LlError = 4,
        [pbr::OriginalName("LL_FATAL")] LlFatal = 5,
        [pbr::OriginalName("LL_METRICS")] LlMetrics = 42,
      }

    }
    #endregion

    // Field numbers
    public const int MsgLogLevelFieldNumber = 1;
    /// <summary>
    /// Starts at 0, which is LlVerbose. A record at that level carries no level field on the wire
    /// and reads back as LlVerbose.
    /// </summary>
    private global::oilinkmessages.LogMessageInfo.Types.LogLevel msgLogLevel_ = 0;
    public const int LogMessageFieldNumber = 2;
    /// <summary>
    /// The string fields start as "" rather than null. Because the setters reject null, the Length
    /// checks in WriteTo, CalculateSize, GetHashCode and MergeFrom can never dereference null.
    /// </summary>
    private string logMessage_ = "";
    public const int FileNameFieldNumber = 3;
    private string fileName_ = "";
    public const int FunctionNameFieldNumber = 4;
    private string functionName_ = "";
    public const int LineNumberFieldNumber = 5;
    /// <summary>
    /// Defaults to 0, which WriteTo treats as absent.
    /// </summary>
    private int lineNumber_;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LogMessageInfo() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LogMessageInfo(LogMessageInfo other) : this() {
      // Copies every field from the source. Strings are immutable, so sharing their references
      // between the two instances is harmless.
      msgLogLevel_ = other.msgLogLevel_;
      logMessage_ = other.logMessage_;
      fileName_ = other.fileName_;
      functionName_ = other.functionName_;
      lineNumber_ = other.lineNumber_;
      // The unknown-field set is cloned rather than shared, so a later merge into either instance
      // does not change the other.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LogMessageInfo Clone() {
      // Produces an independent copy through the copy constructor.
      return new LogMessageInfo(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.LogMessageInfo.Types.LogLevel MsgLogLevel {
      get { return msgLogLevel_; }
      set {
        msgLogLevel_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string LogMessage {
      get { return logMessage_; }
      set {
        // CheckNotNull throws ArgumentNullException on null. This keeps the non-null invariant
        // that the Length checks rely on; clear a field by assigning "".
        logMessage_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string FileName {
      get { return fileName_; }
      set {
        fileName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string FunctionName {
      get { return functionName_; }
      set {
        functionName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int LineNumber {
      get { return lineNumber_; }
      set {
        lineNumber_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // The as-cast turns an object of any other type into null, which the typed overload treats
      // as not equal.
      return Equals(other as LogMessageInfo);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(LogMessageInfo other) {
      // A null argument is never equal, even though an all-default instance would serialize to
      // nothing.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      // Same reference short-circuits the field-by-field comparison.
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Fields are compared by value in declaration order and stop at the first difference. String
      // comparison is ordinal through the == operator.
      if (MsgLogLevel != other.MsgLogLevel) return false;
      if (LogMessage != other.LogMessage) return false;
      if (FileName != other.FileName) return false;
      if (FunctionName != other.FunctionName) return false;
      if (LineNumber != other.LineNumber) return false;
      // Static object.Equals treats two null unknown-field sets as equal, and a null set as
      // unequal to a non-null one.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // XORs the hashes of the non-default fields into a seed of 1. Fields at their default add
      // nothing, which keeps the result consistent with Equals. All-default instances hash to 1.
      int hash = 1;
      if (MsgLogLevel != 0) hash ^= MsgLogLevel.GetHashCode();
      if (LogMessage.Length != 0) hash ^= LogMessage.GetHashCode();
      if (FileName.Length != 0) hash ^= FileName.GetHashCode();
      if (FunctionName.Length != 0) hash ^= FunctionName.GetHashCode();
      if (LineNumber != 0) hash ^= LineNumber.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Renders the message as JSON for logs and debuggers. It is not a wire format.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Each tag is field number shifted left three bits, ORed with the wire type. Here 8 = 1<<3 |
      // 0 is the varint level field; 18, 26 and 34 are fields 2 to 4 with wire type 2, which is
      // length-delimited.
      if (MsgLogLevel != 0) {
        output.WriteRawTag(8);
        output.WriteEnum((int) MsgLogLevel);
      }
      if (LogMessage.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(LogMessage);
      }
      if (FileName.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(FileName);
      }
      if (FunctionName.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(FunctionName);
      }
      if (LineNumber != 0) {
        // Tag 40 = 5<<3 | 0. A negative line number is written as a sign-extended varint and takes
        // ten bytes.
        output.WriteRawTag(40);
        output.WriteInt32(LineNumber);
      }
      // Unknown fields go last, so a message that passes through this class keeps data this class
      // cannot interpret.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (MsgLogLevel != 0) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) MsgLogLevel);
      }
      if (LogMessage.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(LogMessage);
      }
      if (FileName.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(FileName);
      }
      if (FunctionName.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(FunctionName);
      }
      if (LineNumber != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(LineNumber);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(LogMessageInfo other) {
      // Merging null is a no-op rather than an error.
      if (other == null) {
        return;
      }
      // Only non-default values overwrite. A merge can set fields but cannot reset one to 0 or "",
      // so to clear a field, assign it directly.
      if (other.MsgLogLevel != 0) {
        MsgLogLevel = other.MsgLogLevel;
      }
      if (other.LogMessage.Length != 0) {
        LogMessage = other.LogMessage;
      }
      if (other.FileName.Length != 0) {
        FileName = other.FileName;
      }
      if (other.FunctionName.Length != 0) {
        FunctionName = other.FunctionName;
      }
      if (other.LineNumber != 0) {
        LineNumber = other.LineNumber;
      }
      // Unknown fields from both sides are combined rather than replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop. If a field appears more
      // than once, the last occurrence wins because each case simply overwrites.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any unrecognized tag, including a known field number sent with an unexpected wire
            // type, is stored in the unknown set instead of raising an error.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 8: {
            // Assigns the backing field directly with a cast, so out-of-range enum numbers are
            // kept as-is.
            msgLogLevel_ = (global::oilinkmessages.LogMessageInfo.Types.LogLevel) input.ReadEnum();
            break;
          }
          case 18: {
            // String cases go through the setters; ReadString never returns null, so the null
            // check passes.
            LogMessage = input.ReadString();
            break;
          }
          case 26: {
            FileName = input.ReadString();
            break;
          }
          case 34: {
            FunctionName = input.ReadString();
            break;
          }
          case 40: {
            // Tag 40 carries field 5 as a varint read back as a signed 32-bit value.
            LineNumber = input.ReadInt32();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Carries a single count of collected pulses, with the same default-skipping serialization as
  /// the other messages.
  /// </summary>
  public sealed class PulseMessageInfo : pb::IMessage<PulseMessageInfo> {
    private static readonly pb::MessageParser<PulseMessageInfo> _parser = new pb::MessageParser<PulseMessageInfo>(() => new PulseMessageInfo());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<PulseMessageInfo> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Entry 64 of the descriptor's message list; the same ordering requirement applies as for
      // the other Descriptor properties.
      get { return global::oilinkmessages.OILinkMessagesReflection.Descriptor.MessageTypes[64]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    // Field numbers
    public const int NumPulsesCollectedFieldNumber = 1;
    /// <summary>
    /// A count of 0 is treated as absent on the wire.
    /// </summary>
    private int numPulsesCollected_;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public PulseMessageInfo() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public PulseMessageInfo(PulseMessageInfo other) : this() {
      // Copies the count and clones the unknown fields, so the copy shares no mutable state.
      numPulsesCollected_ = other.numPulsesCollected_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public PulseMessageInfo Clone() {
      // Returns an independent copy.
      return new PulseMessageInfo(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int NumPulsesCollected {
      get { return numPulsesCollected_; }
      set {
        numPulsesCollected_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as PulseMessageInfo);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(PulseMessageInfo other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Two instances are equal when their counts and unknown-field sets match.
      if (NumPulsesCollected != other.NumPulsesCollected) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // A zero count leaves the seed of 1 untouched.
      if (NumPulsesCollected != 0) hash ^= NumPulsesCollected.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Tag 8 = field 1, varint. A zero count writes nothing, so an empty instance is zero bytes
      // long.
      if (NumPulsesCollected != 0) {
        output.WriteRawTag(8);
        output.WriteInt32(NumPulsesCollected);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      // Example: a count of 300 needs a two-byte varint, so the size is 1 + 2 = 3.
      if (NumPulsesCollected != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(NumPulsesCollected);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(PulseMessageInfo other) {
      if (other == null) {
        return;
      }
      // A zero count in the source never overwrites a non-zero count here.
      if (other.NumPulsesCollected != 0) {
        NumPulsesCollected = other.NumPulsesCollected;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // Reads until ReadTag returns 0; unknown tags are kept for re-serialization.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 8: {
            NumPulsesCollected = input.ReadInt32();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Holds one named metric. Datatype is a tag alongside four independent value slots. Nothing in
  /// this class ties Datatype to which slot is filled: every non-default slot is written and read
  /// regardless of the tag.
  /// </summary>
  public sealed class MetricsMessageInfo : pb::IMessage<MetricsMessageInfo> {
    private static readonly pb::MessageParser<MetricsMessageInfo> _parser = new pb::MessageParser<MetricsMessageInfo>(() => new MetricsMessageInfo());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<MetricsMessageInfo> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Entry 65 of the descriptor's message list, with the same ordering requirement as the other
      // Descriptor properties.
      get { return global::oilinkmessages.OILinkMessagesReflection.Descriptor.MessageTypes[65]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    #region Nested types
    /// <summary>Container for nested types declared in the MetricsMessageInfo message type.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static class Types {
      /// <summary>
      /// Value kinds for the Datatype field. Float, at 0, is the default and is never written to
      /// the wire.
      /// </summary>
      public enum DataType {
        [pbr::OriginalName("FLOAT")] Float = 0,
        [pbr::OriginalName("BOOL")] Bool = 1,
        [pbr::OriginalName("LONG")] Long = 2,
        [pbr::OriginalName("STRING")] String = 3,
      }

    }
    #endregion

    // Field numbers
    public const int KeynameFieldNumber = 1;
    /// <summary>
    /// Metric name, kept non-null by its setter; "" means absent.
    /// </summary>
    private string keyname_ = "";
    public const int DatatypeFieldNumber = 2;
    /// <summary>
    /// Defaults to 0, which is Float, so a float metric carries no type field on the wire.
    /// </summary>
    private global::oilinkmessages.MetricsMessageInfo.Types.DataType datatype_ = 0;
    public const int BoolDataFieldNumber = 3;
    private bool boolData_;
    public const int IntDataFieldNumber = 5;
    /// <summary>
    /// A 64-bit slot sent as field 5; it defaults to 0.
    /// </summary>
    private long intData_;
    public const int StringDataFieldNumber = 6;
    private string stringData_ = "";
    public const int FloatDataFieldNumber = 7;
    /// <summary>
    /// Sent as a fixed four-byte value rather than a varint.
    /// </summary>
    private float floatData_;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public MetricsMessageInfo() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public MetricsMessageInfo(MetricsMessageInfo other) : this() {
      // Copies every slot from the source and clones the unknown fields, so the copy shares no
      // mutable state.
      keyname_ = other.keyname_;
      datatype_ = other.datatype_;
      boolData_ = other.boolData_;
      intData_ = other.intData_;
      stringData_ = other.stringData_;
      floatData_ = other.floatData_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public MetricsMessageInfo Clone() {
      // Returns an independent copy through the copy constructor.
      return new MetricsMessageInfo(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Keyname {
      get { return keyname_; }
      set {
        // CheckNotNull throws ArgumentNullException, so the Length checks elsewhere never meet
        // null.
        keyname_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::oilinkmessages.MetricsMessageInfo.Types.DataType Datatype {
      get { return datatype_; }
      set {
        datatype_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool BoolData {
      get { return boolData_; }
      set {
        boolData_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long IntData {
      get { return intData_; }
      set {
        intData_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string StringData {
      get { return stringData_; }
      set {
        stringData_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public float FloatData {
      get { return floatData_; }
      set {
        floatData_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as MetricsMessageInfo);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(MetricsMessageInfo other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Keyname != other.Keyname) return false;
      if (Datatype != other.Datatype) return false;
      if (BoolData != other.BoolData) return false;
      if (IntData != other.IntData) return false;
      if (StringData != other.StringData) return false;
      // Floats are compared by bit pattern, not with ==. Two NaNs with identical bits count as
      // equal, which keeps Equals reflexive and consistent with GetHashCode.
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(FloatData, other.FloatData)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (Keyname.Length != 0) hash ^= Keyname.GetHashCode();
      if (Datatype != 0) hash ^= Datatype.GetHashCode();
      if (BoolData != false) hash ^= BoolData.GetHashCode();
      if (IntData != 0L) hash ^= IntData.GetHashCode();
      if (StringData.Length != 0) hash ^= StringData.GetHashCode();
      // Uses the same bitwise comparer as Equals, so instances that compare equal always hash
      // alike, including NaN values.
      if (FloatData != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(FloatData);
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Tag 10 = 1<<3 | 2, a length-delimited name. The later tags are 16 (field 2, varint), 24
      // (field 3, varint), 40 (field 5, varint), 50 (field 6, length-delimited) and 61 = 7<<3 | 5
      // (field 7, fixed 32-bit).
      if (Keyname.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Keyname);
      }
      if (Datatype != 0) {
        output.WriteRawTag(16);
        output.WriteEnum((int) Datatype);
      }
      if (BoolData != false) {
        output.WriteRawTag(24);
        output.WriteBool(BoolData);
      }
      if (IntData != 0L) {
        output.WriteRawTag(40);
        // A negative IntData is written as a ten-byte varint, since int64 uses plain rather than
        // zigzag encoding.
        output.WriteInt64(IntData);
      }
      if (StringData.Length != 0) {
        output.WriteRawTag(50);
        output.WriteString(StringData);
      }
      if (FloatData != 0F) {
        output.WriteRawTag(61);
        // A float is written only when it compares unequal to 0F.
        output.WriteFloat(FloatData);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (Keyname.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Keyname);
      }
      if (Datatype != 0) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Datatype);
      }
      if (BoolData != false) {
        // A bool is one tag byte plus one value byte.
        size += 1 + 1;
      }
      if (IntData != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(IntData);
      }
      if (StringData.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(StringData);
      }
      if (FloatData != 0F) {
        // A float is one tag byte plus a fixed four-byte payload, whatever its value.
        size += 1 + 4;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      // Example: name "cpu" (1 + 1 + 3 = 5), Datatype Long (1 + 1 = 2) and IntData 7 (1 + 1 = 2)
      // total 9 bytes, which matches what WriteTo emits.
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(MetricsMessageInfo other) {
      if (other == null) {
        return;
      }
      // Only non-default slots are copied, so merging a Float-typed message leaves the existing
      // Datatype unchanged, since Float is 0.
      if (other.Keyname.Length != 0) {
        Keyname = other.Keyname;
      }
      if (other.Datatype != 0) {
        Datatype = other.Datatype;
      }
      if (other.BoolData != false) {
        BoolData = other.BoolData;
      }
      if (other.IntData != 0L) {
        IntData = other.IntData;
      }
      if (other.StringData.Length != 0) {
        StringData = other.StringData;
      }
      if (other.FloatData != 0F) {
        FloatData = other.FloatData;
      }
      // Combines unknown fields from both instances rather than replacing this instance's set.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            Keyname = input.ReadString();
            break;
          }
          case 16: {
            // The enum is cast straight into the backing field, so numbers beyond the four listed
            // kinds are preserved.
            datatype_ = (global::oilinkmessages.MetricsMessageInfo.Types.DataType) input.ReadEnum();
            break;
          }
          case 24: {
            // ReadBool treats any non-zero varint as true.
            BoolData = input.ReadBool();
            break;
          }
          case 40: {
            IntData = input.ReadInt64();
            break;
          }
          case 50: {
            StringData = input.ReadString();
            break;
          }
          // Wire type 5 means a fixed four-byte little-endian float follows the tag.
          case 61: {
            FloatData = input.ReadFloat();
            break;
          }
        }
      }
    }

  }

  #endregion


#pragma warning restore 1591, 0612, 3021, 8981
}
#endregion Designer generated code
