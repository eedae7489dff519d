/*
 * Holds one text highlight record as a protocol buffer message: a StartACC/EndACC pair of 64-bit
 * values, bookmark and hyperlink strings, optional foreground and background Color sub-messages,
 * and thirteen character-style flags. Data comes in through the property setters or through
 * MergeFrom(CodedInputStream), which decodes wire tags into fields and keeps any tag it does not
 * recognise in _unknownFields. WriteTo encodes the fields back in ascending field-number order and
 * skips any field that holds its default (0, empty string, null or false). CalculateSize counts
 * exactly the bytes WriteTo emits. Equals, GetHashCode, Clone and MergeFrom(HiliteText) each walk
 * the same field list, so every field appears in all of them.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace oilinkmessages {

  #region Messages
  /// <summary>
  /// Implements the Google.Protobuf IMessage contract, so the library's parser, JsonFormatter and
  /// CodedOutputStream.WriteMessage can handle it like any other message, including as a nested
  /// field of another message.
  /// </summary>
  public sealed class HiliteText : pb::IMessage<HiliteText>
  {
    /// <summary>
    /// The parser builds an empty HiliteText through this factory and then fills it with
    /// MergeFrom(CodedInputStream), so parsing always starts from default field values.
    /// </summary>
    private static readonly pb::MessageParser<HiliteText> _parser = new pb::MessageParser<HiliteText>(() => new HiliteText());
    /// <summary>
    /// Stays null until a tag that is not recognised is read or merged in; WriteTo, CalculateSize
    /// and GetHashCode all test for null before using it.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    public static pb::MessageParser<HiliteText> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      // Picks entry 45 of the message types listed in the file-level reflection descriptor; this
      // class only reads that position and does not check it.
      get { return global::oilinkmessages.OILinkMessagesReflection.Descriptor.MessageTypes[45]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public HiliteText() {
    }

    /// <summary>
    /// Scalars and strings are assigned directly, and strings are immutable. Each non-null Color is
    /// passed through its own Clone instead of sharing the reference, and a null Color stays null.
    /// </summary>
    public HiliteText(HiliteText other) : this() {
      startACC_ = other.startACC_;
      endACC_ = other.endACC_;
      bookmark_ = other.bookmark_;
      hyperlink_ = other.hyperlink_;
      ForegroundColor = other.foregroundColor_ != null
          ? other.ForegroundColor.Clone()
          : null;
      BackgroundColor = other.backgroundColor_ != null
          ? other.BackgroundColor.Clone()
          : null;
      charUnderline_ = other.charUnderline_;
      charItalic_ = other.charItalic_;
      charBold_ = other.charBold_;
      charStrikeout_ = other.charStrikeout_;
      charSmallcaps_ = other.charSmallcaps_;
      charOutline_ = other.charOutline_;
      charShadow_ = other.charShadow_;
      charCaps_ = other.charCaps_;
      charSubscript_ = other.charSubscript_;
      charSuperscript_ = other.charSuperscript_;
      charDoubleUnderline_ = other.charDoubleUnderline_;
      charWordUnderline_ = other.charWordUnderline_;
      charDotUnderline_ = other.charDotUnderline_;
      // Unknown fields read from the source message travel with the copy, so a later WriteTo on
      // the clone re-emits them.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public HiliteText Clone() {
      return new HiliteText(this);
    }

    /// <summary>Field number for the "startACC" field.</summary>
    public const int StartACCFieldNumber = 1;
    /// <summary>
    /// Zero is the proto3 default: a StartACC of 0 is never written and cannot be told apart from
    /// an absent field after a round trip.
    /// </summary>
    private long startACC_;
    public long StartACC {
      get { return startACC_; }
      set {
        startACC_ = value;
      }
    }

    /// <summary>Field number for the "endACC" field.</summary>
    public const int EndACCFieldNumber = 2;
    private long endACC_;
    public long EndACC {
      get { return endACC_; }
      set {
        endACC_ = value;
      }
    }

    /// <summary>Field number for the "bookmark" field.</summary>
    public const int BookmarkFieldNumber = 3;
    /// <summary>
    /// Starts as the empty string rather than null so that WriteTo, CalculateSize, GetHashCode and
    /// MergeFrom can read Bookmark.Length without a null check.
    /// </summary>
    private string bookmark_ = "";
    public string Bookmark {
      get { return bookmark_; }
      set {
        // CheckNotNull throws ArgumentNullException for null, which keeps the never-null rule
        // above; the way to clear the field is to assign the empty string.
        bookmark_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "hyperlink" field.</summary>
    public const int HyperlinkFieldNumber = 4;
    private string hyperlink_ = "";
    public string Hyperlink {
      get { return hyperlink_; }
      set {
        hyperlink_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "foregroundColor" field.</summary>
    public const int ForegroundColorFieldNumber = 5;
    /// <summary>
    /// Null means the colour is absent. The non-null test on this field decides whether the
    /// sub-message is written, hashed, sized or merged.
    /// </summary>
    private global::oilinkmessages.Color foregroundColor_;
    public global::oilinkmessages.Color ForegroundColor {
      get { return foregroundColor_; }
      set {
        foregroundColor_ = value;
      }
    }

    /// <summary>Field number for the "backgroundColor" field.</summary>
    public const int BackgroundColorFieldNumber = 6;
    private global::oilinkmessages.Color backgroundColor_;
    public global::oilinkmessages.Color BackgroundColor {
      get { return backgroundColor_; }
      set {
        backgroundColor_ = value;
      }
    }

    public const int CharUnderlineFieldNumber = 7;
    private bool charUnderline_;
    public bool CharUnderline {
      get { return charUnderline_; }
      set {
        charUnderline_ = value;
      }
    }

    public const int CharItalicFieldNumber = 8;
    private bool charItalic_;
    public bool CharItalic {
      get { return charItalic_; }
      set {
        charItalic_ = value;
      }
    }

    public const int CharBoldFieldNumber = 9;
    private bool charBold_;
    public bool CharBold {
      get { return charBold_; }
      set {
        charBold_ = value;
      }
    }

    public const int CharStrikeoutFieldNumber = 10;
    private bool charStrikeout_;
    public bool CharStrikeout {
      get { return charStrikeout_; }
      set {
        charStrikeout_ = value;
      }
    }

    public const int CharSmallcapsFieldNumber = 11;
    private bool charSmallcaps_;
    public bool CharSmallcaps {
      get { return charSmallcaps_; }
      set {
        charSmallcaps_ = value;
      }
    }

    public const int CharOutlineFieldNumber = 12;
    private bool charOutline_;
    public bool CharOutline {
      get { return charOutline_; }
      set {
        charOutline_ = value;
      }
    }

    public const int CharShadowFieldNumber = 13;
    private bool charShadow_;
    public bool CharShadow {
      get { return charShadow_; }
      set {
        charShadow_ = value;
      }
    }

    public const int CharCapsFieldNumber = 14;
    private bool charCaps_;
    public bool CharCaps {
      get { return charCaps_; }
      set {
        charCaps_ = value;
      }
    }

    public const int CharSubscriptFieldNumber = 15;
    private bool charSubscript_;
    public bool CharSubscript {
      get { return charSubscript_; }
      set {
        charSubscript_ = value;
      }
    }

    /// <summary>
    /// Field 16 is the first one whose tag no longer fits in one byte: 16 &lt;&lt; 3 is 128, which
    /// needs two varint bytes, so this and the later flags cost 2 + 1 bytes each.
    /// </summary>
    public const int CharSuperscriptFieldNumber = 16;
    private bool charSuperscript_;
    public bool CharSuperscript {
      get { return charSuperscript_; }
      set {
        charSuperscript_ = value;
      }
    }

    public const int CharDoubleUnderlineFieldNumber = 17;
    private bool charDoubleUnderline_;
    public bool CharDoubleUnderline {
      get { return charDoubleUnderline_; }
      set {
        charDoubleUnderline_ = value;
      }
    }

    public const int CharWordUnderlineFieldNumber = 18;
    private bool charWordUnderline_;
    public bool CharWordUnderline {
      get { return charWordUnderline_; }
      set {
        charWordUnderline_ = value;
      }
    }

    public const int CharDotUnderlineFieldNumber = 19;
    private bool charDotUnderline_;
    public bool CharDotUnderline {
      get { return charDotUnderline_; }
      set {
        charDotUnderline_ = value;
      }
    }

    public override bool Equals(object other) {
      return Equals(other as HiliteText);
    }

    /// <summary>
    /// Compares field by field and stops at the first difference; two messages are equal only if
    /// their unknown fields match as well.
    /// </summary>
    public bool Equals(HiliteText other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (StartACC != other.StartACC) return false;
      if (EndACC != other.EndACC) return false;
      // The C# string operators compare by value, so two distinct string instances with the same
      // text count as equal.
      if (Bookmark != other.Bookmark) return false;
      if (Hyperlink != other.Hyperlink) return false;
      // The static object.Equals treats two nulls as equal and one null as unequal, and it calls
      // the Color's own Equals only when both sides are non-null.
      if (!object.Equals(ForegroundColor, other.ForegroundColor)) return false;
      if (!object.Equals(BackgroundColor, other.BackgroundColor)) return false;
      if (CharUnderline != other.CharUnderline) return false;
      if (CharItalic != other.CharItalic) return false;
      if (CharBold != other.CharBold) return false;
      if (CharStrikeout != other.CharStrikeout) return false;
      if (CharSmallcaps != other.CharSmallcaps) return false;
      if (CharOutline != other.CharOutline) return false;
      if (CharShadow != other.CharShadow) return false;
      if (CharCaps != other.CharCaps) return false;
      if (CharSubscript != other.CharSubscript) return false;
      if (CharSuperscript != other.CharSuperscript) return false;
      if (CharDoubleUnderline != other.CharDoubleUnderline) return false;
      if (CharWordUnderline != other.CharWordUnderline) return false;
      if (CharDotUnderline != other.CharDotUnderline) return false;
      // Inside this class the two-argument Equals resolves to the static object.Equals, so a
      // message with no unknown fields matches only another message with none.
      return Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Skips default-valued fields in the same way WriteTo does and XORs the rest into a seed of 1.
    /// Messages that are equal under Equals therefore hash alike.
    /// </summary>
    public override int GetHashCode() {
      int hash = 1;
      if (StartACC != 0L) hash ^= StartACC.GetHashCode();
      if (EndACC != 0L) hash ^= EndACC.GetHashCode();
      if (Bookmark.Length != 0) hash ^= Bookmark.GetHashCode();
      if (Hyperlink.Length != 0) hash ^= Hyperlink.GetHashCode();
      if (foregroundColor_ != null) hash ^= ForegroundColor.GetHashCode();
      if (backgroundColor_ != null) hash ^= BackgroundColor.GetHashCode();
      if (CharUnderline != false) hash ^= CharUnderline.GetHashCode();
      if (CharItalic != false) hash ^= CharItalic.GetHashCode();
      if (CharBold != false) hash ^= CharBold.GetHashCode();
      if (CharStrikeout != false) hash ^= CharStrikeout.GetHashCode();
      if (CharSmallcaps != false) hash ^= CharSmallcaps.GetHashCode();
      if (CharOutline != false) hash ^= CharOutline.GetHashCode();
      if (CharShadow != false) hash ^= CharShadow.GetHashCode();
      if (CharCaps != false) hash ^= CharCaps.GetHashCode();
      if (CharSubscript != false) hash ^= CharSubscript.GetHashCode();
      if (CharSuperscript != false) hash ^= CharSuperscript.GetHashCode();
      if (CharDoubleUnderline != false) hash ^= CharDoubleUnderline.GetHashCode();
      if (CharWordUnderline != false) hash ^= CharWordUnderline.GetHashCode();
      if (CharDotUnderline != false) hash ^= CharDotUnderline.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    public override string ToString() {
      // Renders the message as JSON text for logging and debugging; it is not the binary wire
      // form.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    /// <summary>
    /// Each present field is written as a tag followed by its value. The tag is (field number
    /// &lt;&lt; 3) | wire type, emitted as a varint.
    /// </summary>
    public void WriteTo(pb::CodedOutputStream output) {
      if (StartACC != 0L) {
        // Tag 8 is field 1 with wire type 0 (varint): 1 << 3 | 0 = 8.
        output.WriteRawTag(8);
        output.WriteInt64(StartACC);
      }
      if (EndACC != 0L) {
        output.WriteRawTag(16);
        output.WriteInt64(EndACC);
      }
      if (Bookmark.Length != 0) {
        // Tag 26 is field 3 with wire type 2 (length-delimited): 3 << 3 | 2 = 26. WriteString
        // emits the UTF-8 byte count and then the bytes.
        output.WriteRawTag(26);
        output.WriteString(Bookmark);
      }
      if (Hyperlink.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(Hyperlink);
      }
      if (foregroundColor_ != null) {
        // Tag 42 is field 5 as length-delimited (5 << 3 | 2). WriteMessage writes the Color's size
        // as a prefix and then its body.
        output.WriteRawTag(42);
        output.WriteMessage(ForegroundColor);
      }
      if (backgroundColor_ != null) {
        output.WriteRawTag(50);
        output.WriteMessage(BackgroundColor);
      }
      if (CharUnderline != false) {
        output.WriteRawTag(56);
        output.WriteBool(CharUnderline);
      }
      if (CharItalic != false) {
        output.WriteRawTag(64);
        output.WriteBool(CharItalic);
      }
      if (CharBold != false) {
        output.WriteRawTag(72);
        output.WriteBool(CharBold);
      }
      if (CharStrikeout != false) {
        output.WriteRawTag(80);
        output.WriteBool(CharStrikeout);
      }
      if (CharSmallcaps != false) {
        output.WriteRawTag(88);
        output.WriteBool(CharSmallcaps);
      }
      if (CharOutline != false) {
        output.WriteRawTag(96);
        output.WriteBool(CharOutline);
      }
      if (CharShadow != false) {
        output.WriteRawTag(104);
        output.WriteBool(CharShadow);
      }
      if (CharCaps != false) {
        output.WriteRawTag(112);
        output.WriteBool(CharCaps);
      }
      if (CharSubscript != false) {
        output.WriteRawTag(120);
        output.WriteBool(CharSubscript);
      }
      if (CharSuperscript != false) {
        // Tag 128 is field 16 with wire type 0. As a varint, 128 becomes the two bytes 128 (low
        // seven bits 0 plus the continuation bit) and 1.
        output.WriteRawTag(128, 1);
        output.WriteBool(CharSuperscript);
      }
      if (CharDoubleUnderline != false) {
        output.WriteRawTag(136, 1);
        output.WriteBool(CharDoubleUnderline);
      }
      if (CharWordUnderline != false) {
        output.WriteRawTag(144, 1);
        output.WriteBool(CharWordUnderline);
      }
      if (CharDotUnderline != false) {
        output.WriteRawTag(152, 1);
        output.WriteBool(CharDotUnderline);
      }
      // Unknown fields are appended after all known fields, so fields this class did not recognise
      // survive a read-then-write round trip.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    /// <summary>
    /// Has to count the same fields under the same conditions as WriteTo; the library uses this
    /// size for length prefixes, and a mismatch corrupts the output.
    /// </summary>
    public int CalculateSize() {
      int size = 0;
      if (StartACC != 0L) {
        // One tag byte plus the varint length of the value. For example, 300 takes 2 varint bytes,
        // giving 3 in total, while any negative long takes 10 varint bytes, giving 11.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(StartACC);
      }
      if (EndACC != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(EndACC);
      }
      if (Bookmark.Length != 0) {
        // ComputeStringSize counts the length prefix plus the UTF-8 bytes. For "abc" that is 1 + 3
        // = 4, plus 1 tag byte, giving 5.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Bookmark);
      }
      if (Hyperlink.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Hyperlink);
      }
      if (foregroundColor_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ForegroundColor);
      }
      if (backgroundColor_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(BackgroundColor);
      }
      if (CharUnderline != false) {
        // One tag byte for field 7 plus one byte for the encoded value true.
        size += 1 + 1;
      }
      if (CharItalic != false) {
        size += 1 + 1;
      }
      if (CharBold != false) {
        size += 1 + 1;
      }
      if (CharStrikeout != false) {
        size += 1 + 1;
      }
      if (CharSmallcaps != false) {
        size += 1 + 1;
      }
      if (CharOutline != false) {
        size += 1 + 1;
      }
      if (CharShadow != false) {
        size += 1 + 1;
      }
      if (CharCaps != false) {
        size += 1 + 1;
      }
      if (CharSubscript != false) {
        size += 1 + 1;
      }
      if (CharSuperscript != false) {
        // Fields 16 and above need two tag bytes, as in WriteTo, plus one byte for the value.
        size += 2 + 1;
      }
      if (CharDoubleUnderline != false) {
        size += 2 + 1;
      }
      if (CharWordUnderline != false) {
        size += 2 + 1;
      }
      if (CharDotUnderline != false) {
        size += 2 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Only non-default values in other overwrite this message. Merging therefore cannot set a
    /// field back to 0, the empty string or false, and a null other leaves this message unchanged.
    /// </summary>
    public void MergeFrom(HiliteText other) {
      if (other == null) {
        return;
      }
      // For example, if this.StartACC is 5 and other.StartACC is 0, the result stays 5; if
      // other.StartACC is 7, the result becomes 7.
      if (other.StartACC != 0L) {
        StartACC = other.StartACC;
      }
      if (other.EndACC != 0L) {
        EndACC = other.EndACC;
      }
      if (other.Bookmark.Length != 0) {
        Bookmark = other.Bookmark;
      }
      if (other.Hyperlink.Length != 0) {
        Hyperlink = other.Hyperlink;
      }
      // A present colour is merged into the existing Color, which is created first if missing,
      // instead of replacing it. Sub-fields already set here and not set in other are kept.
      if (other.foregroundColor_ != null) {
        if (foregroundColor_ == null) {
          ForegroundColor = new global::oilinkmessages.Color();
        }
        ForegroundColor.MergeFrom(other.ForegroundColor);
      }
      if (other.backgroundColor_ != null) {
        if (backgroundColor_ == null) {
          BackgroundColor = new global::oilinkmessages.Color();
        }
        BackgroundColor.MergeFrom(other.BackgroundColor);
      }
      // A flag that is already true stays true whatever other holds, because a false in other is
      // skipped.
      if (other.CharUnderline != false) {
        CharUnderline = other.CharUnderline;
      }
      if (other.CharItalic != false) {
        CharItalic = other.CharItalic;
      }
      if (other.CharBold != false) {
        CharBold = other.CharBold;
      }
      if (other.CharStrikeout != false) {
        CharStrikeout = other.CharStrikeout;
      }
      if (other.CharSmallcaps != false) {
        CharSmallcaps = other.CharSmallcaps;
      }
      if (other.CharOutline != false) {
        CharOutline = other.CharOutline;
      }
      if (other.CharShadow != false) {
        CharShadow = other.CharShadow;
      }
      if (other.CharCaps != false) {
        CharCaps = other.CharCaps;
      }
      if (other.CharSubscript != false) {
        CharSubscript = other.CharSubscript;
      }
      if (other.CharSuperscript != false) {
        CharSuperscript = other.CharSuperscript;
      }
      if (other.CharDoubleUnderline != false) {
        CharDoubleUnderline = other.CharDoubleUnderline;
      }
      if (other.CharWordUnderline != false) {
        CharWordUnderline = other.CharWordUnderline;
      }
      if (other.CharDotUnderline != false) {
        CharDotUnderline = other.CharDotUnderline;
      }
      // Combines both sets of unknown fields. If neither message has any, the result is still
      // null.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Reads tags until ReadTag returns 0, which happens at the end of the input or of the current
    /// length limit, and applies each field as it arrives.
    /// </summary>
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          // Tags this class does not recognise are kept, not dropped. That includes a known field
          // number sent with another wire type, such as field 1 as tag 10 (wire type 2).
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 8: {
            // If a scalar or string field occurs more than once in the input, the last value read
            // wins.
            StartACC = input.ReadInt64();
            break;
          }
          case 16: {
            EndACC = input.ReadInt64();
            break;
          }
          case 26: {
            Bookmark = input.ReadString();
            break;
          }
          case 34: {
            Hyperlink = input.ReadString();
            break;
          }
          // A repeated occurrence of field 5 is merged into the Color already held rather than
          // replacing it, the same way MergeFrom(HiliteText) handles it.
          case 42: {
            if (foregroundColor_ == null) {
              ForegroundColor = new global::oilinkmessages.Color();
            }
            input.ReadMessage(ForegroundColor);
            break;
          }
          case 50: {
            if (backgroundColor_ == null) {
              BackgroundColor = new global::oilinkmessages.Color();
            }
            input.ReadMessage(BackgroundColor);
            break;
          }
          case 56: {
            CharUnderline = input.ReadBool();
            break;
          }
          case 64: {
            CharItalic = input.ReadBool();
            break;
          }
          case 72: {
            CharBold = input.ReadBool();
            break;
          }
          case 80: {
            CharStrikeout = input.ReadBool();
            break;
          }
          case 88: {
            CharSmallcaps = input.ReadBool();
            break;
          }
          case 96: {
            CharOutline = input.ReadBool();
            break;
          }
          case 104: {
            CharShadow = input.ReadBool();
            break;
          }
          case 112: {
            CharCaps = input.ReadBool();
            break;
          }
          case 120: {
            CharSubscript = input.ReadBool();
            break;
          }
          // ReadTag returns the decoded varint, so the two bytes 128 and 1 written for field 16
          // arrive here as the single value 128.
          case 128: {
            CharSuperscript = input.ReadBool();
            break;
          }
          case 136: {
            CharDoubleUnderline = input.ReadBool();
            break;
          }
          case 144: {
            CharWordUnderline = input.ReadBool();
            break;
          }
          case 152: {
            CharDotUnderline = input.ReadBool();
            break;
          }
        }
      }
    }

  }
  #endregion

}

#endregion
