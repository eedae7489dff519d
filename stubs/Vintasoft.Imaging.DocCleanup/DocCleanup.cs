// Stand-in for VintaSoft Document Cleanup: the OCR preprocessing command with its optional steps,
// and the image regions that page segmentation gives. Only automatic inversion changes pixels;
// the other steps are plain pass-throughs, and segmentation gives the whole page as text.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using Vintasoft.Imaging.ImageProcessing.Info;

namespace Vintasoft.Imaging.ImageProcessing.Info
{
    public enum ImageRegionType { Unknown, Text, Image, Table, Line }

    public class ImageRegion
    {
        public ImageRegion(ImageRegionType type, Rectangle bounds) { Type = type; _bounds = bounds; }
        private readonly Rectangle _bounds;
        public ImageRegionType Type { get; }
        public Rectangle GetBoundingBox() => _bounds;
    }
}

namespace Vintasoft.Imaging.ImageProcessing.Document
{
    public enum LinesType { Dark, Light }

    /// <summary>A cleanup step that leaves the page unchanged in this stand-in.</summary>
    public abstract class PassThroughCommand : ProcessingCommandBase
    {
        protected internal override void Apply(VintasoftImage image) { }
    }

    public class HalftoneRemovalCommand : PassThroughCommand { }
    public class BorderClearCommand : PassThroughCommand { }
    public class DespeckleCommand : PassThroughCommand { }
    public class DeskewCommand : PassThroughCommand { }
    public class HolePunchRemovalCommand : PassThroughCommand { }
    public class AutoTextOrientationCommand : PassThroughCommand { }

    public class LineRemovalCommand : PassThroughCommand
    {
        public LineRemovalCommand(LinesType linesType) { LinesType = linesType; }
        public LinesType LinesType { get; }
    }

    /// <summary>Inverts a page whose mean luminance is dark (light text on a dark page).</summary>
    public class AutoInvertCommand : ProcessingCommandBase
    {
        protected internal override void Apply(VintasoftImage image)
        {
            long sum = 0, count = 0;
            ForEachPixel(image.Bitmap, (a, r, g, b) => { sum += Luminance(r, g, b); count++; return Argb(a, r, g, b); });
            if (count > 0 && sum / count < 128)
                new Color.InvertCommand().ExecuteInPlace(image);
        }
    }

    public class SegmentationCommand : ProcessingCommandBase
    {
        public int BorderSize { get; set; }
        public ReadOnlyCollection<ImageRegion> TextRegions { get; private set; } = new ReadOnlyCollection<ImageRegion>(new List<ImageRegion>());

        protected internal override void Apply(VintasoftImage image)
        {
            var page = new Rectangle(BorderSize, BorderSize, System.Math.Max(1, image.Width - 2 * BorderSize), System.Math.Max(1, image.Height - 2 * BorderSize));
            TextRegions = new ReadOnlyCollection<ImageRegion>(new List<ImageRegion> { new ImageRegion(ImageRegionType.Text, page) });
        }
    }

    /// <summary>Runs the steps that are set (null steps are skipped), in the order below.</summary>
    public class OcrPreprocessingCommand : ProcessingCommandBase
    {
        public AutoInvertCommand AutomaticalInvert { get; set; } = new AutoInvertCommand();
        public AutoTextOrientationCommand AutomaticalOrientation { get; set; } = new AutoTextOrientationCommand();
        public HalftoneRemovalCommand HalftoneRemoval { get; set; } = new HalftoneRemovalCommand();
        public BorderClearCommand BorderClear { get; set; } = new BorderClearCommand();
        public DespeckleCommand Despeckle { get; set; } = new DespeckleCommand();
        public DeskewCommand Deskew { get; set; } = new DeskewCommand();
        public HolePunchRemovalCommand HolePunchRemoval { get; set; } = new HolePunchRemovalCommand();
        public SegmentationCommand Segmentation { get; set; } = new SegmentationCommand();

        /// <summary>The text regions the last run's segmentation found.</summary>
        public ReadOnlyCollection<ImageRegion> SegmentationTextRegions => Segmentation?.TextRegions;

        protected internal override void Apply(VintasoftImage image)
        {
            foreach (ProcessingCommandBase step in new ProcessingCommandBase[] { AutomaticalInvert, AutomaticalOrientation, HalftoneRemoval, BorderClear, Despeckle, Deskew, HolePunchRemoval, Segmentation })
                step?.ExecuteInPlace(image);
        }
    }
}
