/*
 * Holds the settings chosen when a session is created: case, output location, format and type,
 * resolutions, colour and pixel format, PowerPoint and resizing modes, timeout and candidate
 * passwords. Creator, OutputLocation and SessionName are init-only, and the rest can be changed
 * later.
 */
using System.Collections.Generic;

namespace NearNativeImagingContract.DataObjects
{
    public interface INewImagingSession
    {
        string CaseIdentifier { get; set; }

        ColorType ColorType { get; set; }

        string Creator { get; init; }

        int HorizontalResolution { get; set; }

        ImageOutputFormat OutputFormat { get; set; }

        string OutputLocation { get; init; }

        ImageOutputType OutputType { get; set; }

        IList<string>? Passwords { get; set; }

        PixelFormat PixelFormat { get; set; }

        PowerPointImagingType PowerPointType { get; set; }

        ResizingTypes ResizingType { get; set; }

        string SessionName { get; init; }

        int TimeOut { get; set; }

        int VerticalResolution { get; set; }
    }
}
