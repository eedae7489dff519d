#pragma warning disable IDE1006

using IxvaroOcrServer.Structures;

using System;
using System.Runtime.InteropServices;
using System.Security;

namespace IxvaroOcrServer.WinAPI.UnSafe;

/// <summary>
/// <c>P&#x2F;Invoke</c> interface for <c>RTK.dll</c>.
/// </summary>
[SuppressUnmanagedCodeSecurity]
public static class rtk
{
    /// <summary>
    /// ExactSpelling stops the runtime from also probing for an A- or W-suffixed export, so the
    /// native name must match exactly. VBByRefStr hands native code a buffer sized from the string
    /// passed in and copies what it writes back into pcVerName, so the caller passes a string
    /// already long enough, for example new string(' ', 64). The two version numbers come back
    /// through the ref shorts.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKAbout([MarshalAs(UnmanagedType.VBByRefStr)] ref string pcVerName, ref short usVerMajor, ref short usVerMinor);

    /// <summary>
    /// The client handle is an IntPtr here, while RTKClientCreate writes it into an int, so that
    /// value is wrapped with new IntPtr(handle) before it is passed.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientCodePageGet(IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientCodePageSet(IntPtr PRTKCLIENT, short usCodePage);

    /// <summary>
    /// The new handle is written into the caller's int through the ref parameter. That int goes
    /// unchanged to int-typed parameters such as RTKClientExport and RTKClientFileOpen, and is
    /// wrapped with new IntPtr(handle) for the IntPtr-typed ones.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientCreate(ref int PRTKCLIENT);

    /// <summary>
    /// Takes the client as IntPtr, so the int from RTKClientCreate is wrapped the same way as for
    /// the getters and setters.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientDestroy(IntPtr RTKClient);

    /// <summary>
    /// pszDict is a ref int, so the marshaler converts no text: the native side writes a 32-bit
    /// value, and if that value addresses ANSI text the caller reads it itself, for instance with
    /// Marshal.PtrToStringAnsi(new IntPtr(value)).
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientDictUserGet(IntPtr PRTKCLIENT, ref int pszDict);

    /// <summary>
    /// The dictionary name goes out as an ANSI buffer, and because of VBByRefStr any change the
    /// native side makes to it is copied back into lpcUserDictName.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientDictUserSet(IntPtr PRTKCLIENT, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpcUserDictName);

    /// <summary>
    /// Unlike the VBByRefStr parameters elsewhere, lpFileName is a plain string, so it goes out as
    /// a one-way ANSI copy and nothing the native side writes reaches the caller. The client is an
    /// int here, taken straight from RTKClientCreate.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientExport(int PRTKCLIENT, short sFormatID, string lpFileName);

    /// <summary>
    /// The client handle is an int and the file name a VBByRefStr, so native changes to the name
    /// are copied back into the caller's string.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientFileOpen(int PRTKCLIENT, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszFilename);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientIllegibleGet(IntPtr PRTKCLIENT);

    /// <summary>
    /// cIllegible is a short, not a char, so a character value is cast before passing; (short)'~'
    /// gives 126.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientIllegibleSet(IntPtr PRTKCLIENT, short cIllegible);

    /// <summary>
    /// bTmpWrite is a short rather than a bool, so 0 and 1 cross as 16-bit integers without the
    /// 4-byte BOOL conversion used by the bool parameters further down. Both handles are int here.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientImageTmpFileSet(int PRTKCLIENT, int pRTKImage, short bTmpWrite);

    /// <summary>
    /// The Get and Set entries from here on take the client as IntPtr and exchange each option as a
    /// short, so option values range from -32768 to 32767.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientInverseDetectionGet(IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientInverseDetectionSet(IntPtr PRTKCLIENT, short usOption);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientLanguageGet(IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientLanguageSet(IntPtr PRTKCLIENT, short usLanguage);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientLocateMethodGet(IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientLocateMethodSet(IntPtr PRTKCLIENT, short usOptions);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientLocatePicturesGet(IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientLocatePicturesSet(IntPtr PRTKCLIENT, short usOption);

    /// <summary>
    /// usStartPage is a 16-bit short and the file name a VBByRefStr, so native writes to pszTRF
    /// come back into the caller's string.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientNativeFileMerge(IntPtr PRTKCLIENT, short usStartPage, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszTRF);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientPageDelete(IntPtr PRTKCLIENT, short usN);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientPageInsert(IntPtr PRTKCLIENT, short usN);

    /// <summary>
    /// The page handle is written into ppPage as an int, while the page functions below take
    /// IntPtr, so it is wrapped before those calls. RTKClientPageNUnlock takes the page index, not
    /// this handle.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientPageNLock(IntPtr PRTKCLIENT, short usN, ref int ppPage);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientPageNUnlock(IntPtr PRTKCLIENT, short usN);

    /// <summary>
    /// Both page positions are shorts, which caps them at 32767.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientPageReorder(IntPtr PRTKCLIENT, short usNFrom, short usNTo);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientPageTotalGet(IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientPDFExportJBIG2CompressGet(IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientPDFExportJBIG2CompressSet(IntPtr PRTKCLIENT, short usOptions);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientPDFOptimizedForWebSet(IntPtr PRTKCLIENT, short usOptions);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientPDFThumbnailExportGet(IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientPDFThumbnailExportSet(IntPtr PRTKCLIENT, short usOptions);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientPictExportMethodGet(IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientPictExportMethodSet(IntPtr PRTKCLIENT, short usOption);

    /// <summary>
    /// A bool return is marshaled as a 4-byte Win32 BOOL, so any nonzero native result becomes
    /// true.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern bool RTKClientPictWhiteOutTextGet(IntPtr PRTKCLIENT);

    /// <summary>
    /// The bool argument goes out as a 4-byte BOOL holding 1 for true and 0 for false, not as the
    /// single byte the managed type occupies.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientPictWhiteOutTextSet(IntPtr PRTKCLIENT, bool usOption);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientProcessSmallRegion(IntPtr PRTKCLIENT, bool bSmallRegion);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientRecognizeMethodGet(IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientRecognizeMethodSet(IntPtr PRTKCLIENT, short usOption);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientSplitOptionGet(IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKClientSplitOptionSet(IntPtr PRTKCLIENT, short usOption);

    /// <summary>
    /// Band functions mix handle types: the bottom getter takes IntPtr, while the first-byte, top
    /// and total-bytes getters take int, which RTKImageBandNGet returns directly.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKImageBandBottomGet(IntPtr pRTKImgBand);

    /// <summary>
    /// Only one byte is returned by value; no buffer is marshaled.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern byte RTKImageBandFirstByteGet(int pRTKImgBand);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern int RTKImageBandNGet(IntPtr pRTKImage, short usIndex);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKImageBandTopGet(int pRTKImgBand);

    /// <summary>
    /// Unlike the short-typed sizes elsewhere, the byte total is a 32-bit int, so totals past 32767
    /// are not cut to 16 bits.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern int RTKImageBandTotalBytesGet(int pRTKImgBand);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKImageBandTotalGet(int pRTKImage);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKImageDiscard(int pRTKImage);

    /// <summary>
    /// The image handle is IntPtr here though RTKPageImageGet returns int. sFileType and sPageNo
    /// are plain 16-bit values, and native changes to the VBByRefStr file name are copied back.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKImageFileRead(IntPtr pRTKImage, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszFilename, short sFileType, short sPageNo);

    /// <summary>
    /// Lock, unlock and the lock count all take the int image handle, so the value from
    /// RTKPageImageGet is used without conversion.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKImageLock(int pRTKImage);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKImageLockCountGet(int pRTKImage);

    /// <summary>
    /// prcSource is passed by value, so the native side gets a copy of the Rect and cannot change
    /// the caller's rectangle. pBuffer is raw memory the caller allocates, sizes and keeps alive
    /// for the call, for example through Marshal.AllocHGlobal; the marshaler does not manage it.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKImageRectCopy(int pRTKImage, Rect prcSource, IntPtr pBuffer);

    /// <summary>
    /// All six outputs are written through ref shorts, so each is a signed 16-bit value: a stored
    /// 40000 arrives as -25536, and a (ushort) cast turns it back into 40000. The call returns
    /// nothing, so there is no status to check.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern void RTKImageSizeGet(int pRTKImage, ref short pusWidth, ref short pusHeight, ref short pusXResolution, ref short pusYResolution, ref short pusBitsPerSample, ref short pusSamplesPerPixel);

    /// <summary>
    /// The size arguments are shorts, so values above 32767 are passed by an unchecked cast from
    /// ushort; for example (short)40000 is -25536.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKImageSizeSet(int pRTKImage, short usWidth, short usHeight, short usXResolution, short usYResolution, short pusBitsPerSample, short pusSamplesPerPixel);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKImageUnlock(int pRTKImage);

    /// <summary>
    /// All three paths are marshaled one-way as ANSI strings, and a null pszCustomerID goes out as
    /// a null pointer.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKInit(string pszBasePath, string pszTempPath, string? pszCustomerID);

    /// <summary>
    /// The rectangle is passed by ref, so the native side fills the caller's Rect in place; the
    /// void return gives no status.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern void RTKLineRectGet(int pRTKLine, ref Rect prcLine);

    /// <summary>
    /// Returns an int handle and also writes the run's start position and length into the two ref
    /// shorts.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern int RTKLineStyleRunNGet(int pRTKLine, short usIndex, ref short pusStartPos, ref short pusRunLen);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKLineStyleRunTotalGet(int pRTKLine);

    /// <summary>
    /// Line and suspect handles are int throughout, so values returned by RTKLineSuspectNGet go
    /// straight into the RTKSuspect functions.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern int RTKLineSuspectNGet(int pRTKLine, short usIndex);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKLineSuspectTotalGet(int pRTKLine);

    /// <summary>
    /// VBByRefStr hands native code a buffer the size of the string passed in and copies the
    /// written text back, so buffer is allocated first, for example as new string(' ', length). A
    /// null buffer goes out as a null pointer.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKLineTextGet(int pRTKLine, [MarshalAs(UnmanagedType.VBByRefStr)] ref string? buffer);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKLineTextLenGet(int pRTKLine);

    /// <summary>
    /// Auto-rotation, black-and-white conversion, deskew, locate and recognize each come as a trio
    /// of start, cancel and status entries. Start and cancel take both the page and the client as
    /// IntPtr, while the status getter needs only the page.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageAutoRotate(IntPtr pRTKPage, IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageAutoRotateCancel(IntPtr pRTKPage, IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageAutoRotateStatusGet(IntPtr pRTKPage);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageBWImageConvert(IntPtr pRTKPage, IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageBWImageConvertCancel(IntPtr pRTKPage, IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageBWImageConvertStatusGet(IntPtr pRTKPage);

    /// <summary>
    /// pDeskewData is raw unmanaged memory the caller supplies; IntPtr.Zero passes a null pointer.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageDeskew(IntPtr pRTKPage, IntPtr PRTKCLIENT, IntPtr pDeskewData);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageDeskewCancel(IntPtr pRTKPage, IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageDeskewStatusGet(IntPtr pRTKPage);

    /// <summary>
    /// The image handle comes back as an int, matching the int-typed image functions above but
    /// needing new IntPtr(value) for RTKImageFileRead.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern int RTKPageImageGet(IntPtr pRTKPage);

    /// <summary>
    /// The page is an int here, though most page functions take IntPtr.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageInfoExport(int pRTKPage, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszFilename);

    /// <summary>
    /// Takes no arguments, so no client or page handle is involved.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageInfoExportInit();

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageLocate(IntPtr pRTKPage, IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageLocateCancel(IntPtr pRTKPage, IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageLocateStatusGet(IntPtr pRTKPage);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageLockCountGet(IntPtr pRTKPage);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageProgressGet(IntPtr pRTKPage);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageRecognize(IntPtr pRTKPage, IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageRecognizeCancel(IntPtr pRTKPage, IntPtr PRTKCLIENT);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageRecognizeStatusGet(IntPtr pRTKPage);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern int RTKPageREPageGet(int pRTKPage);

    /// <summary>
    /// Region handles come back as int, while RTKRgnLineTotalGet and RTKRgnLineNGet take IntPtr and
    /// RTKRgnRectGet takes int, so the same value is wrapped for some calls and passed as is for
    /// others.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern int RTKPageRgnNGet(IntPtr pRTKPage, short usIndex);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageRgnTotalGet(IntPtr pRTKPage);

    /// <summary>
    /// Four ref shorts receive the outputs; unlike RTKImageSizeGet, this call returns a short.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageSizeGet(int pRTKPage, ref short pusWidth, ref short pusHeight, ref short pusHorRes, ref short pusVerRes);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageStyleGet(IntPtr pRTKPage);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageStyleSet(IntPtr pRTKPage, short usOption);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageTextRgnDelete(IntPtr pRTKPage, short usIndex);

    /// <summary>
    /// prcTextRgn is passed by ref, so the native side reads the caller's Rect in place, and any
    /// change it makes stays visible afterwards.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageTextRgnInsert(IntPtr pRTKPage, short usIndex, ref Rect prcTextRgn);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageTextRgnModify(IntPtr pRTKPage, short usIndex, ref Rect prcTextRgn);

    /// <summary>
    /// The Rect for the region at usIndex is written into the caller's variable through the ref
    /// argument.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageTextRgnNGet(IntPtr pRTKPage, short usIndex, ref Rect prcTextRgn);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageTextRgnPixelFlavorGet(IntPtr pRTKPage, short usN);

    /// <summary>
    /// Although this is a setter, usStyle is passed by ref, so the caller supplies a variable and
    /// the native side may overwrite it.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageTextRgnPixelFlavorSet(IntPtr pRTKPage, short usN, ref short usStyle);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageTextRgnStyleGet(IntPtr pRTKPage, short usIndex);

    /// <summary>
    /// Here the style is passed by value, unlike in the pixel-flavor setter above.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageTextRgnStyleSet(IntPtr pRTKPage, short usIndex, short usStyle);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKPageTextRgnTotalGet(IntPtr pRTKPage);

    /// <summary>
    /// Takes the region as IntPtr and returns the line at usIndex as an int, which the int-typed
    /// RTKLine functions accept directly.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern int RTKRgnLineNGet(IntPtr pRTKPgn, short usIndex);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKRgnLineTotalGet(IntPtr pRTKRgn);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern void RTKRgnRectGet(int pRTKPage, ref Rect prcRgn);

    /// <summary>
    /// Style values come back as single unsigned bytes, 0 to 255.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern byte RTKStyleAttrGet(int pRTKStyle);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern byte RTKStyleFontGet(int pRTKStyle);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern byte RTKStylePtSizeGet(int pRTKStyle);

    /// <summary>
    /// The confidence is an unsigned byte, so it ranges from 0 to 255 and never reads negative.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern byte RTKSuspectConfidenceGet(int pRTKSuspect);

    /// <summary>
    /// The result crosses as a 4-byte BOOL; any nonzero value is true.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern bool RTKSuspectIsIllegible(int pRTKSuspect);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKSuspectPositionGet(int pRTKSuspect);

    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern void RTKSuspectRectGet(int pRTKSuspect, ref Rect prcSuspect);

    /// <summary>
    /// Takes no handle and returns a short.
    /// </summary>
    [DllImport("rtk.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern short RTKTerm();
}
