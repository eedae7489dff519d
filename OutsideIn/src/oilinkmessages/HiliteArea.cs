using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;

namespace oilinkmessages
{
    public sealed class HiliteArea : IMessage<HiliteArea>, IEquatable<HiliteArea>, IDeepCloneable<HiliteArea>
    {
        /// <summary>Field number for the "section" field.</summary>
        public const int SectionFieldNumber = 1;

        /// <summary>Field number for the "top" field.</summary>
        public const int TopFieldNumber = 2;

        /// <summary>Field number for the "left" field.</summary>
        public const int LeftFieldNumber = 3;

        /// <summary>Field number for the "width" field.</summary>
        public const int WidthFieldNumber = 4;

        /// <summary>Field number for the "height" field.</summary>
        public const int HeightFieldNumber = 5;

        /// <summary>Field number for the "units" field.</summary>
        public const int UnitsFieldNumber = 6;

        /// <summary>Field number for the "user_data" field.</summary>
        public const int UserDataFieldNumber = 7;

        /// <summary>Field number for the "fill_color" field.</summary>
        public const int FillColorFieldNumber = 8;

        /// <summary>Field number for the "fill_opacity" field.</summary>
        public const int FillOpacityFieldNumber = 9;

        /// <summary>Field number for the "border_top_color" field.</summary>
        public const int BorderTopColorFieldNumber = 10;

        /// <summary>Field number for the "border_top_thickness" field.</summary>
        public const int BorderTopThicknessFieldNumber = 11;

        /// <summary>Field number for the "border_left_color" field.</summary>
        public const int BorderLeftColorFieldNumber = 12;

        /// <summary>Field number for the "border_left_thickness" field.</summary>
        public const int BorderLeftThicknessFieldNumber = 13;

        /// <summary>Field number for the "border_bottom_color" field.</summary>
        public const int BorderBottomColorFieldNumber = 14;

        /// <summary>Field number for the "border_bottom_thickness" field.</summary>
        public const int BorderBottomThicknessFieldNumber = 15;

        /// <summary>Field number for the "border_right_color" field.</summary>
        public const int BorderRightColorFieldNumber = 16;

        /// <summary>Field number for the "border_right_thickness" field.</summary>
        public const int BorderRightThicknessFieldNumber = 17;

        /// <summary>Field number for the "border_style" field.</summary>
        public const int BorderStyleFieldNumber = 18;

        private UnknownFieldSet _unknownFields;

        private long section_;

        private long top_;

        private long left_;

        private long width_;

        private long height_;

        private HiliteUnits units_;

        private long userData_;

        private Color fillColor_;

        private float fillOpacity_;

        private Color borderTopColor_;

        private long borderTopThickness_;

        private Color borderLeftColor_;

        private long borderLeftThickness_;

        private Color borderBottomColor_;

        private long borderBottomThickness_;

        private Color borderRightColor_;

        private long borderRightThickness_;

        private oilinkmessages.HiliteArea.Types.HiliteAreaBorderStyle borderStyle_;

        private static readonly MessageParser<HiliteArea> _parser = new MessageParser<HiliteArea>(() => new HiliteArea());

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public static class Types
        {
            /// <summary>Nested enum for HiliteArea.HiliteAreaBorderStyle.</summary>
            public enum HiliteAreaBorderStyle
            {
                [pbr::OriginalName("NONE")] None = 0,
                [pbr::OriginalName("SOLID")] Solid = 1,
                [pbr::OriginalName("DOT")] Dot = 2,
                [pbr::OriginalName("DASH")] Dash = 3,
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public static MessageParser<HiliteArea> Parser
        {
            get { return _parser; }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public static pbr::MessageDescriptor Descriptor
        {
            get { return OILinkMessagesReflection.Descriptor.MessageTypes[46]; }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        pbr::MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public HiliteArea()
        {
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public HiliteArea(HiliteArea other)
            : this()
        {
            section_ = other.section_;
            top_ = other.top_;
            left_ = other.left_;
            width_ = other.width_;
            height_ = other.height_;
            units_ = other.units_;
            userData_ = other.userData_;
            fillColor_ = other.fillColor_ != null ? other.fillColor_.Clone() : null;
            fillOpacity_ = other.fillOpacity_;
            borderTopColor_ = other.borderTopColor_ != null ? other.borderTopColor_.Clone() : null;
            borderTopThickness_ = other.borderTopThickness_;
            borderLeftColor_ = other.borderLeftColor_ != null ? other.borderLeftColor_.Clone() : null;
            borderLeftThickness_ = other.borderLeftThickness_;
            borderBottomColor_ = other.borderBottomColor_ != null ? other.borderBottomColor_.Clone() : null;
            borderBottomThickness_ = other.borderBottomThickness_;
            borderRightColor_ = other.borderRightColor_ != null ? other.borderRightColor_.Clone() : null;
            borderRightThickness_ = other.borderRightThickness_;
            borderStyle_ = other.borderStyle_;
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public HiliteArea Clone()
        {
            return new HiliteArea(this);
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public long Section
        {
            get { return section_; }
            set
            {
                section_ = value;
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public long Top
        {
            get { return top_; }
            set
            {
                top_ = value;
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public long Left
        {
            get { return left_; }
            set
            {
                left_ = value;
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public long Width
        {
            get { return width_; }
            set
            {
                width_ = value;
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public long Height
        {
            get { return height_; }
            set
            {
                height_ = value;
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public HiliteUnits Units
        {
            get { return units_; }
            set
            {
                units_ = value;
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public long UserData
        {
            get { return userData_; }
            set
            {
                userData_ = value;
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public Color FillColor
        {
            get { return fillColor_; }
            set
            {
                fillColor_ = value;
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public float FillOpacity
        {
            get { return fillOpacity_; }
            set
            {
                fillOpacity_ = value;
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public Color BorderTopColor
        {
            get { return borderTopColor_; }
            set
            {
                borderTopColor_ = value;
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public long BorderTopThickness
        {
            get { return borderTopThickness_; }
            set
            {
                borderTopThickness_ = value;
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public Color BorderLeftColor
        {
            get { return borderLeftColor_; }
            set
            {
                borderLeftColor_ = value;
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public long BorderLeftThickness
        {
            get { return borderLeftThickness_; }
            set
            {
                borderLeftThickness_ = value;
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public Color BorderBottomColor
        {
            get { return borderBottomColor_; }
            set
            {
                borderBottomColor_ = value;
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public long BorderBottomThickness
        {
            get { return borderBottomThickness_; }
            set
            {
                borderBottomThickness_ = value;
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public Color BorderRightColor
        {
            get { return borderRightColor_; }
            set
            {
                borderRightColor_ = value;
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public long BorderRightThickness
        {
            get { return borderRightThickness_; }
            set
            {
                borderRightThickness_ = value;
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public oilinkmessages.HiliteArea.Types.HiliteAreaBorderStyle BorderStyle
        {
            get { return borderStyle_; }
            set
            {
                borderStyle_ = value;
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as HiliteArea);
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public bool Equals(HiliteArea other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            if (Section != other.Section)
            {
                return false;
            }

            if (Top != other.Top)
            {
                return false;
            }

            if (Left != other.Left)
            {
                return false;
            }

            if (Width != other.Width)
            {
                return false;
            }

            if (Height != other.Height)
            {
                return false;
            }

            if (Units != other.Units)
            {
                return false;
            }

            if (UserData != other.UserData)
            {
                return false;
            }

            if (!object.Equals(FillColor, other.FillColor))
            {
                return false;
            }

            if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(FillOpacity, other.FillOpacity))
            {
                return false;
            }

            if (!object.Equals(BorderTopColor, other.BorderTopColor))
            {
                return false;
            }

            if (BorderTopThickness != other.BorderTopThickness)
            {
                return false;
            }

            if (!object.Equals(BorderLeftColor, other.BorderLeftColor))
            {
                return false;
            }

            if (BorderLeftThickness != other.BorderLeftThickness)
            {
                return false;
            }

            if (!object.Equals(BorderBottomColor, other.BorderBottomColor))
            {
                return false;
            }

            if (BorderBottomThickness != other.BorderBottomThickness)
            {
                return false;
            }

            if (!object.Equals(BorderRightColor, other.BorderRightColor))
            {
                return false;
            }

            if (BorderRightThickness != other.BorderRightThickness)
            {
                return false;
            }

            if (BorderStyle != other.BorderStyle)
            {
                return false;
            }

            return Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            int hash = 1;
            if (Section != 0L)
            {
                hash ^= Section.GetHashCode();
            }

            if (Top != 0L)
            {
                hash ^= Top.GetHashCode();
            }

            if (Left != 0L)
            {
                hash ^= Left.GetHashCode();
            }

            if (Width != 0L)
            {
                hash ^= Width.GetHashCode();
            }

            if (Height != 0L)
            {
                hash ^= Height.GetHashCode();
            }

            if (Units != 0)
            {
                hash ^= Units.GetHashCode();
            }

            if (UserData != 0L)
            {
                hash ^= UserData.GetHashCode();
            }

            if (fillColor_ != null)
            {
                hash ^= FillColor.GetHashCode();
            }

            if (FillOpacity != 0F)
            {
                hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(FillOpacity);
            }

            if (borderTopColor_ != null)
            {
                hash ^= BorderTopColor.GetHashCode();
            }

            if (BorderTopThickness != 0L)
            {
                hash ^= BorderTopThickness.GetHashCode();
            }

            if (borderLeftColor_ != null)
            {
                hash ^= BorderLeftColor.GetHashCode();
            }

            if (BorderLeftThickness != 0L)
            {
                hash ^= BorderLeftThickness.GetHashCode();
            }

            if (borderBottomColor_ != null)
            {
                hash ^= BorderBottomColor.GetHashCode();
            }

            if (BorderBottomThickness != 0L)
            {
                hash ^= BorderBottomThickness.GetHashCode();
            }

            if (borderRightColor_ != null)
            {
                hash ^= BorderRightColor.GetHashCode();
            }

            if (BorderRightThickness != 0L)
            {
                hash ^= BorderRightThickness.GetHashCode();
            }

            if (BorderStyle != 0)
            {
                hash ^= BorderStyle.GetHashCode();
            }

            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }

            return hash;
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public override string ToString()
        {
            return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output)
        {
            if (Section != 0L)
            {
                output.WriteRawTag(8);
                output.WriteInt64(Section);
            }

            if (Top != 0L)
            {
                output.WriteRawTag(16);
                output.WriteInt64(Top);
            }

            if (Left != 0L)
            {
                output.WriteRawTag(24);
                output.WriteInt64(Left);
            }

            if (Width != 0L)
            {
                output.WriteRawTag(32);
                output.WriteInt64(Width);
            }

            if (Height != 0L)
            {
                output.WriteRawTag(40);
                output.WriteInt64(Height);
            }

            if (Units != 0)
            {
                output.WriteRawTag(48);
                output.WriteEnum((int)Units);
            }

            if (UserData != 0L)
            {
                output.WriteRawTag(56);
                output.WriteInt64(UserData);
            }

            if (fillColor_ != null)
            {
                output.WriteRawTag(66);
                output.WriteMessage(FillColor);
            }

            if (FillOpacity != 0F)
            {
                output.WriteRawTag(77);
                output.WriteFloat(FillOpacity);
            }

            if (borderTopColor_ != null)
            {
                output.WriteRawTag(82);
                output.WriteMessage(BorderTopColor);
            }

            if (BorderTopThickness != 0L)
            {
                output.WriteRawTag(88);
                output.WriteInt64(BorderTopThickness);
            }

            if (borderLeftColor_ != null)
            {
                output.WriteRawTag(98);
                output.WriteMessage(BorderLeftColor);
            }

            if (BorderLeftThickness != 0L)
            {
                output.WriteRawTag(104);
                output.WriteInt64(BorderLeftThickness);
            }

            if (borderBottomColor_ != null)
            {
                output.WriteRawTag(114);
                output.WriteMessage(BorderBottomColor);
            }

            if (BorderBottomThickness != 0L)
            {
                output.WriteRawTag(120);
                output.WriteInt64(BorderBottomThickness);
            }

            if (borderRightColor_ != null)
            {
                output.WriteRawTag(130, 1);
                output.WriteMessage(BorderRightColor);
            }

            if (BorderRightThickness != 0L)
            {
                output.WriteRawTag(136, 1);
                output.WriteInt64(BorderRightThickness);
            }

            if (BorderStyle != 0)
            {
                output.WriteRawTag(144, 1);
                output.WriteEnum((int)BorderStyle);
            }

            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(output);
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            if (Section != 0L)
            {
                size += 1 + pb::CodedOutputStream.ComputeInt64Size(Section);
            }

            if (Top != 0L)
            {
                size += 1 + pb::CodedOutputStream.ComputeInt64Size(Top);
            }

            if (Left != 0L)
            {
                size += 1 + pb::CodedOutputStream.ComputeInt64Size(Left);
            }

            if (Width != 0L)
            {
                size += 1 + pb::CodedOutputStream.ComputeInt64Size(Width);
            }

            if (Height != 0L)
            {
                size += 1 + pb::CodedOutputStream.ComputeInt64Size(Height);
            }

            if (Units != 0)
            {
                size += 1 + pb::CodedOutputStream.ComputeEnumSize((int)Units);
            }

            if (UserData != 0L)
            {
                size += 1 + pb::CodedOutputStream.ComputeInt64Size(UserData);
            }

            if (fillColor_ != null)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(FillColor);
            }

            if (FillOpacity != 0F)
            {
                size += 1 + 4;
            }

            if (borderTopColor_ != null)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(BorderTopColor);
            }

            if (BorderTopThickness != 0L)
            {
                size += 1 + pb::CodedOutputStream.ComputeInt64Size(BorderTopThickness);
            }

            if (borderLeftColor_ != null)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(BorderLeftColor);
            }

            if (BorderLeftThickness != 0L)
            {
                size += 1 + pb::CodedOutputStream.ComputeInt64Size(BorderLeftThickness);
            }

            if (borderBottomColor_ != null)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(BorderBottomColor);
            }

            if (BorderBottomThickness != 0L)
            {
                size += 1 + pb::CodedOutputStream.ComputeInt64Size(BorderBottomThickness);
            }

            if (borderRightColor_ != null)
            {
                size += 2 + pb::CodedOutputStream.ComputeMessageSize(BorderRightColor);
            }

            if (BorderRightThickness != 0L)
            {
                size += 2 + pb::CodedOutputStream.ComputeInt64Size(BorderRightThickness);
            }

            if (BorderStyle != 0)
            {
                size += 2 + pb::CodedOutputStream.ComputeEnumSize((int)BorderStyle);
            }

            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }

            return size;
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public void MergeFrom(HiliteArea other)
        {
            if (other == null)
            {
                return;
            }

            if (other.Section != 0L)
            {
                Section = other.Section;
            }

            if (other.Top != 0L)
            {
                Top = other.Top;
            }

            if (other.Left != 0L)
            {
                Left = other.Left;
            }

            if (other.Width != 0L)
            {
                Width = other.Width;
            }

            if (other.Height != 0L)
            {
                Height = other.Height;
            }

            if (other.Units != 0)
            {
                Units = other.Units;
            }

            if (other.UserData != 0L)
            {
                UserData = other.UserData;
            }

            if (other.fillColor_ != null)
            {
                if (fillColor_ == null)
                {
                    FillColor = new Color();
                }

                FillColor.MergeFrom(other.FillColor);
            }

            if (other.FillOpacity != 0F)
            {
                FillOpacity = other.FillOpacity;
            }

            if (other.borderTopColor_ != null)
            {
                if (borderTopColor_ == null)
                {
                    BorderTopColor = new Color();
                }

                BorderTopColor.MergeFrom(other.BorderTopColor);
            }

            if (other.BorderTopThickness != 0L)
            {
                BorderTopThickness = other.BorderTopThickness;
            }

            if (other.borderLeftColor_ != null)
            {
                if (borderLeftColor_ == null)
                {
                    BorderLeftColor = new Color();
                }

                BorderLeftColor.MergeFrom(other.BorderLeftColor);
            }

            if (other.BorderLeftThickness != 0L)
            {
                BorderLeftThickness = other.BorderLeftThickness;
            }

            if (other.borderBottomColor_ != null)
            {
                if (borderBottomColor_ == null)
                {
                    BorderBottomColor = new Color();
                }

                BorderBottomColor.MergeFrom(other.BorderBottomColor);
            }

            if (other.BorderBottomThickness != 0L)
            {
                BorderBottomThickness = other.BorderBottomThickness;
            }

            if (other.borderRightColor_ != null)
            {
                if (borderRightColor_ == null)
                {
                    BorderRightColor = new Color();
                }

                BorderRightColor.MergeFrom(other.BorderRightColor);
            }

            if (other.BorderRightThickness != 0L)
            {
                BorderRightThickness = other.BorderRightThickness;
            }

            if (other.BorderStyle != 0)
            {
                BorderStyle = other.BorderStyle;
            }

            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                switch (tag)
                {
                default:
                    _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                    break;
                case 8: {
                        Section = input.ReadInt64();
                        break;
                    }
                case 16: {
                        Top = input.ReadInt64();
                        break;
                    }
                case 24: {
                        Left = input.ReadInt64();
                        break;
                    }
                case 32: {
                        Width = input.ReadInt64();
                        break;
                    }
                case 40: {
                        Height = input.ReadInt64();
                        break;
                    }
                case 48: {
                        Units = (HiliteUnits)input.ReadEnum();
                        break;
                    }
                case 56: {
                        UserData = input.ReadInt64();
                        break;
                    }
                case 66: {
                        if (fillColor_ == null)
                        {
                            FillColor = new Color();
                        }

                        input.ReadMessage(FillColor);
                        break;
                    }
                case 77: {
                        FillOpacity = input.ReadFloat();
                        break;
                    }
                case 82: {
                        if (borderTopColor_ == null)
                        {
                            BorderTopColor = new Color();
                        }

                        input.ReadMessage(BorderTopColor);
                        break;
                    }
                case 88: {
                        BorderTopThickness = input.ReadInt64();
                        break;
                    }
                case 98: {
                        if (borderLeftColor_ == null)
                        {
                            BorderLeftColor = new Color();
                        }

                        input.ReadMessage(BorderLeftColor);
                        break;
                    }
                case 104: {
                        BorderLeftThickness = input.ReadInt64();
                        break;
                    }
                case 114: {
                        if (borderBottomColor_ == null)
                        {
                            BorderBottomColor = new Color();
                        }

                        input.ReadMessage(BorderBottomColor);
                        break;
                    }
                case 120: {
                        BorderBottomThickness = input.ReadInt64();
                        break;
                    }
                case 130: {
                        if (borderRightColor_ == null)
                        {
                            BorderRightColor = new Color();
                        }

                        input.ReadMessage(BorderRightColor);
                        break;
                    }
                case 136: {
                        BorderRightThickness = input.ReadInt64();
                        break;
                    }
                case 144: {
                        BorderStyle = (oilinkmessages.HiliteArea.Types.HiliteAreaBorderStyle)input.ReadEnum();
                        break;
                    }
                }
            }
        }
    }
}
