/*
 * Presentation imaging choices; TargetFileOptions defaults to Slides.
 */
namespace Production.Imaging.Common.Enums
{
    public enum PowerPointImagingTypes
    {
        Slides,
        SlidesAndNotes,
        SlidesAndNotesFullPage
    }

}
