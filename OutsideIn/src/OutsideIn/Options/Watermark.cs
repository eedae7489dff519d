/*
 * Holds the settings for an image watermark: the image source wrapped as IBasicIO, an opacity, a
 * scale mode, a nine-way anchor and percentage offsets. Setters route through SetField, SetOpacity
 * and SetPercent, which check ranges and throw ArgumentException before changing the stored value.
 * The anchor is one enum value packing a vertical bit and a horizontal bit, which
 * GetVertAnchorPosition and GetHorzAnchorPosition split back into small codes. The image
 * constructors turn m_bEnabled on, and setting opacity to zero turns it off.
 */
using System;
using System.IO;

using OutsideIn.Common.Interface;
using OutsideIn.Common;

namespace OutsideIn.Options {

	/// <summary>
	/// Summary description for Watermark.
	/// </summary>
	public class Watermark {

		/// <summary>
		/// Anchor Position describes how to align the watermark in relation
		/// to the scaled image.
		/// </summary>
		public enum ANCHORPOSITION {
			/// <summary>
			/// Each value adds one vertical flag (0x100, 0x200, 0x400) to one horizontal flag (0x1,
			/// 0x2, 0x4); for example, BottomRight is 0x400 + 0x4 = 0x404.
			/// </summary>
			TopLeft = VANCHORTOP + HANCHORLEFT, TopCenter = VANCHORTOP + HANCHORCENTER, TopRight = VANCHORTOP + HANCHORRIGHT,
			CenterLeft = VANCHORCENTER + HANCHORLEFT, CenterCenter = VANCHORCENTER + HANCHORCENTER, CenterRight = VANCHORCENTER + HANCHORRIGHT,
			BottomLeft = VANCHORBOTTOM + HANCHORLEFT, BottomCenter = VANCHORBOTTOM + HANCHORCENTER, BottomRight = VANCHORBOTTOM + HANCHORRIGHT
		};


		internal enum ScaleModeValue {
			NoScale = 0x0000,
			Percent = 0x0001,
			FitToPage = 0x0002
		};

		/// <summary>
		/// Stays null for the parameterless constructor, so WMBasicIO returns null when no image
		/// was given.
		/// </summary>
		private IBasicIO m_BasicIO = null;
		internal bool m_bEnabled = false;

		private ScaleModeValue m_Scalemode = ScaleModeValue.NoScale;
		private ANCHORPOSITION m_AnchorPosition = ANCHORPOSITION.CenterCenter;
		private int m_Opacity = 50;
		private int m_Percent = 0;

		internal const int VANCHORTOP = 0x100;
		internal const int VANCHORCENTER = 0x200;
		internal const int VANCHORBOTTOM = 0x400;
		internal const int HANCHORLEFT = 0x1;
		internal const int HANCHORCENTER = 0x2;
		internal const int HANCHORRIGHT = 0x4;

		private int m_VertOffset = 0;
		private int m_HorzOffset = 0;

		public Watermark() {
			m_bEnabled = false;
		}

		
		/// <summary>
		/// Bounds are inclusive, and on failure it throws before assigning, so the field keeps its
		/// old value.
		/// </summary>
		private void SetField(int value,ref int fld,int min,int max,string fieldname)
		{
			if (value < min || value > max) {
				throw new ArgumentException(fieldname + " value is out of range");
			}
			fld = value;
		}

		
		internal IBasicIO WMBasicIO {
			get { return m_BasicIO; }
		}

		public int Opacity {
			get { return m_Opacity; }
			set { SetOpacity(value); }
		}

		private void SetOpacity(int opacity) {
			// Accepts 1 through 255 (VANCHORTOP is 0x100). A value of 0 disables the watermark
			// instead of being stored, so Opacity still reports the previous value.
			if (opacity > 0 && opacity < VANCHORTOP) {
				m_Opacity = opacity;
				return;
			}
			if (opacity == 0) {
				m_bEnabled = false;
				return;
			}
			throw new ArgumentException("Opacity value is out of range");
		}

		internal ScaleModeValue Scalemode {
			get { return m_Scalemode; }
			set { m_Scalemode = value; }
		}

		
		public int Percent {
			get { return m_Percent; }
			set { SetPercent(value); }
		}

		/// <summary>
		/// Percent 0 switches back to NoScale, and any value from 1 to 100 selects Percent mode.
		/// For example, setting 40 stores 40 and Percent. An out-of-range value throws in SetField
		/// and leaves both fields unchanged.
		/// </summary>
		private void SetPercent(int Value) {
			SetField(Value, ref m_Percent, 0, 100, "Percent");
			if (m_Percent == 0) {
				m_Scalemode = ScaleModeValue.NoScale;
			} else {
				m_Scalemode = ScaleModeValue.Percent;
			}
		}

		/// <summary>
		/// Determine the vertical anchor for the watermark based on m_AnchorPosition
		/// </summary>
		/// <returns>Valid IN_IVP_WATERMARK_VERT_ANCHOR</returns>
		internal int GetVertAnchorPosition() {
			// Masks off the horizontal bits: TopRight is 0x104, and 0x104 & 0xF00 gives 0x100, so
			// this returns 1.
			switch ((int)m_AnchorPosition & 0xF00) {
				case VANCHORTOP:
					return 1; // top
				case VANCHORCENTER:
					return 0; // center
				case VANCHORBOTTOM:
					return 2; // bottom
				default:
					return 0; // center
			}
		}

		/// <summary>
		/// Determine the horizontal anchor for the watermark based on m_AnchorPosition
		/// </summary>
		/// <returns>Valid IN_IVP_WATERMARK_HORZ_ANCHOR</returns>
		internal int GetHorzAnchorPosition() {
			// Masks off the vertical bits: TopRight gives 0x104 & 0x0F = 0x4, so this returns 2.
			// An integer cast to the enum with no recognised bit falls to center.
			switch ((int)m_AnchorPosition & 0x0F) {
				case HANCHORLEFT:
					return 1; // left
				case HANCHORCENTER:
					return 0; // center
				case HANCHORRIGHT:
					return 2; // right
				default:
					return 0; // center
			}
		}

		public ANCHORPOSITION AnchorPosition {
			get { return m_AnchorPosition; }
			set { m_AnchorPosition = value; }
		}

		public int VertOffset {
			get { return m_VertOffset; }
			set { SetField(value, ref m_VertOffset, -100, 100, "Vertical Offset"); }
		}

		public int HorzOffset {
			get { return m_HorzOffset; }
			set { SetField(value, ref m_HorzOffset, -100, 100, "Horizontal Offset"); }
		}

		/// <summary>
		/// The image-only constructors enable the watermark with the field defaults: opacity 50,
		/// CenterCenter, NoScale and zero offsets.
		/// </summary>
		public Watermark(FileInfo file) {
			m_BasicIO = new FileToBasicIO(file, false);
			m_bEnabled = true;
		}

		public Watermark(string filename) {
			m_BasicIO = new FileToBasicIO(new FileInfo(filename), false);
			m_bEnabled = true;
		}

		public Watermark(System.IO.Stream stream) {
			m_BasicIO = new StreamToBasicIO(stream, null, false);
			m_bEnabled = true;
		}

		public Watermark(FileInfo file, int Opacity, int Percent, ANCHORPOSITION Anchor, int VerticalOffset, int HorizontalOffset) {
			// Enabled is set before SetOpacity runs, so an opacity of 0 leaves the watermark
			// disabled even though an image was supplied. An invalid argument throws partway
			// through construction.
			m_bEnabled = true;
			m_BasicIO = new FileToBasicIO(file, false);
			SetOpacity(Opacity);
			SetPercent(Percent);
			m_AnchorPosition = Anchor;
			SetField(VerticalOffset, ref m_VertOffset, -100, 100, "Vertical Offset");
			SetField(HorizontalOffset, ref m_HorzOffset, -100, 100, "Horizontal Offset");
		}

		public Watermark(String filename, int Opacity, int Percent, ANCHORPOSITION Anchor, int VerticalOffset, int HorizontalOffset) {
			m_bEnabled = true;
			m_BasicIO = new FileToBasicIO(new FileInfo(filename), false);
			SetOpacity(Opacity);
			SetPercent(Percent);
			m_AnchorPosition = Anchor;
			SetField(VerticalOffset, ref m_VertOffset, -100, 100, "Vertical Offset");
			SetField(HorizontalOffset, ref m_HorzOffset, -100, 100, "Horizontal Offset");
		}

		public Watermark(System.IO.Stream stream, int Opacity, int Percent, ANCHORPOSITION Anchor, int VerticalOffset, int HorizontalOffset) {
			m_bEnabled = true;
			m_BasicIO = new StreamToBasicIO(stream, null, false);
			SetOpacity(Opacity);
			SetPercent(Percent);
			m_AnchorPosition = Anchor;
			SetField(VerticalOffset, ref m_VertOffset, -100, 100, "Vertical Offset");
			SetField(HorizontalOffset, ref m_HorzOffset, -100, 100, "Horizontal Offset");
		}
	}
}
