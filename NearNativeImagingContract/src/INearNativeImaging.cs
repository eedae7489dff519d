/*
 * Declares the client-facing imaging API and the enums the contract shares. CreateSession returns
 * an int id that StartImaging, CancelSession and DeleteSession take, and each new item passed to
 * AddItems carries its own ImagingSessionId. Sessions can be listed as active or filtered by
 * state, either as stored sessions or with status figures. The enums fix the stored values for
 * colour, output format and type, item and session states, pixel formats, PowerPoint layout and
 * resizing modes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using NearNativeImagingContract.DataObjects;
using NearNativeImagingContract.Status;

namespace NearNativeImagingContract
{
    public interface INearNativeImaging
    {
        int AddItems(ICollection<INewImagingItem> imagingItems);

        void CancelSession(int imagingSessionId);

        int CreateSession(INewImagingSession imagingSession);

        void DeleteSession(int imagingSessionId);

        IEnumerable<IImagingSession> GetActiveSessions();

        IEnumerable<IImagingSession> GetSessions(IEnumerable<ImagingSessionState> states);

        /// <summary>
        /// imagingSessionId defaults to 0, so callers may omit it; how 0 is treated is left to the
        /// implementation.
        /// </summary>
        IEnumerable<ISessionStatus> GetSessionStatus(
            IEnumerable<ImagingSessionState> states,
            int imagingSessionId = 0);

        void StartImaging(int imagingSessionId);
    }

    /// <summary>
    /// Byte-backed with BlackAndWhite = 1 and Color = 2, so a default value of 0 matches no member;
    /// ImageOutputFormat below follows the same pattern.
    /// </summary>
    public enum ColorType : byte
    {
        /// <summary>BlackAndWhite ColorType.</summary>
        [Description("Black And White")]
        BlackAndWhite = 1,

        /// <summary>Color ColorType.</summary>
        [Description("Color")]
        Color = 2
    }


    public enum ImageOutputFormat : byte
    {

        /// <summary>SinglePage format type.</summary>
        [Description("Single Page")]
        SinglePage = 1,

        /// <summary>MultiPage format type.</summary>
        [Description("Multi-Page")]
        MultiPage = 2
    }


    /// <summary>
    /// Values run Tif = 1, pdf = 2, JPEG = 3, and the member names keep their mixed casing, so
    /// case-sensitive Enum.Parse lookups must match it exactly.
    /// </summary>
    public enum ImageOutputType : byte
    {
        /// <summary>Tiff output type.</summary>
        Tif = 1,

        /// <summary>Document output type.</summary>
        pdf = 2,

        /// <summary>JPEG output type (NearNativeImagingLib's ImagingProvider turns it into JPEG pages).</summary>
        JPEG = 3
    }


    /// <summary>
    /// Pending is 0, so an item state that was never set reads as Pending.
    /// </summary>
    public enum ImagingItemState : byte
    {
        [Description("No Errors/Pending process completion")]
        Pending = 0,
        Success = 1,
        Fail = 2,
        Canceled = 3,
        /// <summary>The source needs a password that was not given.</summary>
        Blocked = 4
    }


    /// <summary>
    /// Starts at Created = 1 and counts up, so each Resizing member sits 8 above its imaging
    /// counterpart (Created 1, ResizingCreated 9) and Finalizing is 17; inserting a member in the
    /// middle shifts every later stored value.
    /// </summary>
    public enum ImagingSessionState : byte
    {
        [Description("Created")]
        Created = 1,
        [Description("Pending")]
        Pending,
        [Description("In Progress")]
        InProgress,
        [Description("Completed")]
        Completed,
        [Description("Completed With Errors")]
        CompletedWithErrors,
        [Description("Failed")]
        Failed,
        [Description("Canceled")]
        Canceled,
        [Description("Deleted")]
        Deleted,
        [Description("Resizing Created")]
        ResizingCreated,
        [Description("Resizing Pending")]
        ResizingPending,
        [Description("Resizing In Progress")]
        ResizingInProgress,
        [Description("Resizing Completed")]
        ResizingCompleted,
        [Description("Resizing Completed With Errors")]
        ResizingCompletedWithErrors,
        [Description("Resizing Failed")]
        ResizingFailed,
        [Description("Resizing Canceled")]
        ResizingCanceled,
        [Description("Resizing Deleted")]
        ResizingDeleted,
        [Description("Finalizing")]
        Finalizing,
    }


    /// <summary>
    /// Values are explicit and not in sorted order (Max24 = 255 comes before 17, 34 and 65), so
    /// casts from stored bytes map by value, not position; 0 is UseSourceSettings.
    /// </summary>
    public enum PixelFormat : byte
    {
        UseSourceSettings = 0,
        Indexed1 = 1,
        BlackWhite = 2,
        Indexed4 = 4,
        Indexed8 = 8,
        Gray8 = 9,
        Bgr555 = 14,
        Bgr565 = 15,
        Gray16 = 16,
        Bgr24 = 24,
        Bgr32 = 32,
        Bgra32 = 33,
        Bgr48 = 48,
        Bgra64 = 64,
        Max24 = 255,
        Format16bppArgb1555 = 17,
        Format32bppPArgb = 34,
        Format64bppPArgb = 65
    }

    /// <summary>
    /// Implicit values 0, 1 and 2, so an unset PowerPointType is Slides.
    /// </summary>
    public enum PowerPointImagingType : byte
    {
        Slides,
        SlidesAndNotes,
        SlidesAndNotesFullPage
    }


    /// <summary>
    /// Values are grouped by range: 0 is pending, 1 and 2 downsized, 11 and 12 upsized, 21 to 24
    /// combined, 97 no resize needed, and 98 upward failure, cancel and critical error outcomes.
    /// </summary>
    public enum ResizingItemState : byte
    {
        Pending = 0,

        DownsizedEightFiveByEleven = 1,
        DownsizedElevenBySeventeen = 2,
        UpsizedKeepImageSize = 11,
        UpsizedFitToPage = 12,
        BothEightFiveByElevenAndKeepImageSize = 21,
        BothElevenBySeventeenAndKeepImageSize = 22,
        BothEightFiveByElevenAndFitToPage = 23,
        BothElevenBySeventeenAndFitToPage = 24,

        ResizeNotRequired = 97,


        Fail = 98,
        Canceled = 99,
        ResizeOversizeCriticalError = 100,
        ResizeUndersizeCriticalError = 101,
        ResizeJpegError = 102
    }


    /// <summary>
    /// Unlike the other enums this one is int-backed, with implicit values 0 to 8 and None as the
    /// default.
    /// </summary>
    public enum ResizingTypes
    {
        None,

        EightFiveByEleven,
        ElevenBySeventeen,
        KeepImageSize,
        FitToPage,
        EightFiveByElevenAndKeepImageSize,
        ElevenBySeventeenAndKeepImageSize,
        EightFiveByElevenAndFitToPage,
        ElevenBySeventeenAndFitToPage
    }
}
