// Stand-in for Aspose.Slides' PresentationFactory.GetPresentationInfo: tells PowerPoint formats
// apart by container and main-part content type.
using AsposeStandIn;
using System.IO;

namespace Aspose.Slides
{
    public enum LoadFormat { Unknown, Ppt, Pot, Pps, Pptx, Ppsx, Potx, Pptm, Ppsm, Potm, Odp }

    public interface IPresentationInfo
    {
        LoadFormat LoadFormat { get; }
    }

    public interface IPresentationFactory
    {
        IPresentationInfo GetPresentationInfo(Stream stream);
    }

    public class PresentationFactory : IPresentationFactory
    {
        public static IPresentationFactory Instance { get; } = new PresentationFactory();

        public IPresentationInfo GetPresentationInfo(Stream stream)
        {
            return new PresentationInfo(Detect(new FormatSniff(stream)));
        }

        private static LoadFormat Detect(FormatSniff s)
        {
            if (s.HasOleStream("PowerPoint Document"))
                return LoadFormat.Ppt;
            if (s.HasContentType("presentationml.presentation.main+xml"))
                return LoadFormat.Pptx;
            if (s.HasContentType("presentationml.slideshow.main+xml"))
                return LoadFormat.Ppsx;
            if (s.HasContentType("presentationml.template.main+xml"))
                return LoadFormat.Potx;
            if (s.HasContentType("ms-powerpoint.presentation.macroEnabled.main+xml"))
                return LoadFormat.Pptm;
            if (s.HasContentType("ms-powerpoint.slideshow.macroEnabled.main+xml"))
                return LoadFormat.Ppsm;
            if (s.HasContentType("ms-powerpoint.template.macroEnabled.main+xml"))
                return LoadFormat.Potm;
            if (s.OdfMimeType == "application/vnd.oasis.opendocument.presentation")
                return LoadFormat.Odp;
            return LoadFormat.Unknown;
        }

        private sealed class PresentationInfo : IPresentationInfo
        {
            public PresentationInfo(LoadFormat loadFormat)
            {
                LoadFormat = loadFormat;
            }

            public LoadFormat LoadFormat { get; }
        }
    }
}
