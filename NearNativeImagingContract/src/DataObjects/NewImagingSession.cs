/*
 * Implements the session settings with defaults of colour, 300 by 300 resolution, multi-page PDF
 * output and Bgr24 pixels; PowerPointType, ResizingType and TimeOut keep their zero values, which
 * are Slides, None and 0.
 */
using System.Collections.Generic;
using NearNativeImagingContract.DataObjects;

namespace NearNativeImagingContract.DataObjects;

public class NewImagingSession : INewImagingSession
{
    public ColorType ColorType { get; set; } = ColorType.Color;

    public int HorizontalResolution { get; set; } = 300;

    public ImageOutputFormat OutputFormat { get; set; } = ImageOutputFormat.MultiPage;

    public ImageOutputType OutputType { get; set; } = ImageOutputType.pdf;

    public PixelFormat PixelFormat { get; set; } = PixelFormat.Bgr24;

    public int VerticalResolution { get; set; } = 300;

    /// <summary>
    /// Sets the four identity fields; the init-only ones among them can only be given here or in an
    /// object initializer.
    /// </summary>
    public NewImagingSession(string sessionName,
                             string caseIdentifier,
                             string creator,
                             string outputLocation)
    {
        SessionName = sessionName;
        CaseIdentifier = caseIdentifier;
        Creator = creator;
        OutputLocation = outputLocation;
    }

    /// <summary>
    /// Lets derived types build an instance without the identity values, which leaves those strings
    /// null despite their non-nullable types.
    /// </summary>
    protected NewImagingSession()
    {
    }

    public string CaseIdentifier { get; set; } = null!;

    public string Creator { get; init; } = null!;

    public string OutputLocation { get; init; } = null!;

    public IList<string>? Passwords { get; set; }

    public PowerPointImagingType PowerPointType { get; set; }

    public ResizingTypes ResizingType { get; set; }

    public string SessionName { get; init; } = null!;

    public int TimeOut { get; set; }
}
