using System;
using IxvaroOcrServer.Persistence;

namespace IxvaroOcrServer.WinAPI
{
    /// <summary>
    /// Result codes of the RTK engine calls, by the engine's constants in Expervision (its error
    /// codes are 16-bit values from 0xF001 up). EXCEPTION is no engine code: it is what
    /// SafeInvoke.rtk returns when the native call itself throws (engine missing, access
    /// violation), so the caller can rebuild the engine.
    /// </summary>
    public static class RTK_E
    {
        public const short OK = Expervision.NOERROR;
        public const short EXCEPTION = -1;
        public const short WARNING_NO_MORE_TEXT = Expervision.RTKERR_LOCATEDONE;
        public const short WARNING_PARTIAL_RECOGNIZED = Expervision.RTKERR_RECOGNIZEDONE;
        public const short NO_TEXT_LOCATED = unchecked((short)Expervision.RTKERR_NOTEXT);
        public const short NO_IMAGE_PROCESSED = unchecked((short)Expervision.RTKERR_IMAGE_NOWHERE);
        public const short END_OF_FILE = unchecked((short)Expervision.RTKERR_PAGE_OFFLIMIT);
    }

    public static partial class SafeInvoke
    {
        /// <summary>
        /// The RTK calls as the engine code makes them: client, page, image, region and line handles
        /// are the 32-bit values the engine hands out (kept in int fields), passed on to the
        /// <see cref="UnSafe.rtk"/> declarations. Any exception from the native call is turned into
        /// <see cref="RTK_E.EXCEPTION"/> (or a null handle for the calls that return one).
        /// </summary>
        public static class rtk
        {
            private static short Call(Func<short> call)
            {
                try
                {
                    return call();
                }
                catch (Exception)
                {
                    return RTK_E.EXCEPTION;
                }
            }

            private static int Handle(Func<int> call)
            {
                try
                {
                    return call();
                }
                catch (Exception)
                {
                    return 0;
                }
            }

            public static short RTKInit(string pszBasePath, string pszTempPath, string pszCustomerID) => Call(() => UnSafe.rtk.RTKInit(pszBasePath, pszTempPath, pszCustomerID));

            public static short RTKTerm() => Call(() => UnSafe.rtk.RTKTerm());

            public static short RTKClientCreate(ref int PRTKCLIENT)
            {
                try
                {
                    return UnSafe.rtk.RTKClientCreate(ref PRTKCLIENT);
                }
                catch (Exception)
                {
                    return RTK_E.EXCEPTION;
                }
            }

            public static short RTKClientDestroy(int PRTKCLIENT) => Call(() => UnSafe.rtk.RTKClientDestroy(new IntPtr(PRTKCLIENT)));

            public static short RTKClientExport(int PRTKCLIENT, int sFormatID, string lpFileName) => Call(() => UnSafe.rtk.RTKClientExport(PRTKCLIENT, (short)sFormatID, lpFileName));

            public static short RTKClientLanguageSet(int PRTKCLIENT, short usLanguage) => Call(() => UnSafe.rtk.RTKClientLanguageSet(new IntPtr(PRTKCLIENT), usLanguage));

            public static short RTKClientLocateMethodSet(int PRTKCLIENT, int usOptions) => Call(() => UnSafe.rtk.RTKClientLocateMethodSet(new IntPtr(PRTKCLIENT), (short)usOptions));

            public static short RTKClientLocatePicturesSet(int PRTKCLIENT, int usOption) => Call(() => UnSafe.rtk.RTKClientLocatePicturesSet(new IntPtr(PRTKCLIENT), (short)usOption));

            public static short RTKClientPDFExportJBIG2CompressSet(int PRTKCLIENT, short usOptions) => Call(() => UnSafe.rtk.RTKClientPDFExportJBIG2CompressSet(new IntPtr(PRTKCLIENT), usOptions));

            public static short RTKClientPDFOptimizedForWebSet(int PRTKCLIENT, short usOptions) => Call(() => UnSafe.rtk.RTKClientPDFOptimizedForWebSet(new IntPtr(PRTKCLIENT), usOptions));

            public static short RTKClientPDFThumbnailExportSet(int PRTKCLIENT, short usOptions) => Call(() => UnSafe.rtk.RTKClientPDFThumbnailExportSet(new IntPtr(PRTKCLIENT), usOptions));

            public static short RTKClientPageDelete(int PRTKCLIENT, short usN) => Call(() => UnSafe.rtk.RTKClientPageDelete(new IntPtr(PRTKCLIENT), usN));

            public static short RTKClientPageInsert(int PRTKCLIENT, short usN) => Call(() => UnSafe.rtk.RTKClientPageInsert(new IntPtr(PRTKCLIENT), usN));

            public static short RTKClientPageNLock(int PRTKCLIENT, short usN, ref int ppPage)
            {
                try
                {
                    return UnSafe.rtk.RTKClientPageNLock(new IntPtr(PRTKCLIENT), usN, ref ppPage);
                }
                catch (Exception)
                {
                    return RTK_E.EXCEPTION;
                }
            }

            public static short RTKClientPageNUnlock(int PRTKCLIENT, short usN) => Call(() => UnSafe.rtk.RTKClientPageNUnlock(new IntPtr(PRTKCLIENT), usN));

            public static short RTKClientPageTotalGet(int PRTKCLIENT) => Call(() => UnSafe.rtk.RTKClientPageTotalGet(new IntPtr(PRTKCLIENT)));

            public static short RTKClientPictExportMethodSet(int PRTKCLIENT, int usOption) => Call(() => UnSafe.rtk.RTKClientPictExportMethodSet(new IntPtr(PRTKCLIENT), (short)usOption));

            public static short RTKClientRecognizeMethodSet(int PRTKCLIENT, short usOption) => Call(() => UnSafe.rtk.RTKClientRecognizeMethodSet(new IntPtr(PRTKCLIENT), usOption));

            public static short RTKClientSplitOptionSet(int PRTKCLIENT, int usOption) => Call(() => UnSafe.rtk.RTKClientSplitOptionSet(new IntPtr(PRTKCLIENT), (short)usOption));

            public static short RTKImageFileRead(int pRTKImage, ref string pszFilename, short sFileType, short sPageNo)
            {
                try
                {
                    return UnSafe.rtk.RTKImageFileRead(new IntPtr(pRTKImage), ref pszFilename, sFileType, sPageNo);
                }
                catch (Exception)
                {
                    return RTK_E.EXCEPTION;
                }
            }

            public static void RTKImageSizeGet(int pRTKImage, ref short pusWidth, ref short pusHeight, ref short pusXResolution, ref short pusYResolution, ref short pusBitsPerSample, ref short pusSamplesPerPixel)
            {
                UnSafe.rtk.RTKImageSizeGet(pRTKImage, ref pusWidth, ref pusHeight, ref pusXResolution, ref pusYResolution, ref pusBitsPerSample, ref pusSamplesPerPixel);
            }

            public static short RTKLineSuspectTotalGet(int pRTKLine) => Call(() => UnSafe.rtk.RTKLineSuspectTotalGet(pRTKLine));

            public static short RTKLineTextGet(int pRTKLine, ref string buffer)
            {
                try
                {
                    return UnSafe.rtk.RTKLineTextGet(pRTKLine, ref buffer);
                }
                catch (Exception)
                {
                    return RTK_E.EXCEPTION;
                }
            }

            public static short RTKPageAutoRotate(int pRTKPage, int PRTKCLIENT) => Call(() => UnSafe.rtk.RTKPageAutoRotate(new IntPtr(pRTKPage), new IntPtr(PRTKCLIENT)));

            public static short RTKPageBWImageConvert(int pRTKPage, int PRTKCLIENT) => Call(() => UnSafe.rtk.RTKPageBWImageConvert(new IntPtr(pRTKPage), new IntPtr(PRTKCLIENT)));

            public static short RTKPageLocate(int pRTKPage, int PRTKCLIENT) => Call(() => UnSafe.rtk.RTKPageLocate(new IntPtr(pRTKPage), new IntPtr(PRTKCLIENT)));

            public static short RTKPageRecognize(int pRTKPage, int PRTKCLIENT) => Call(() => UnSafe.rtk.RTKPageRecognize(new IntPtr(pRTKPage), new IntPtr(PRTKCLIENT)));

            public static short RTKPageInfoExportInit() => Call(() => UnSafe.rtk.RTKPageInfoExportInit());

            public static int RTKPageImageGet(int pRTKPage) => Handle(() => UnSafe.rtk.RTKPageImageGet(new IntPtr(pRTKPage)));

            public static int RTKPageREPageGet(int pRTKPage) => Handle(() => UnSafe.rtk.RTKPageREPageGet(pRTKPage));

            public static int RTKPageRgnNGet(int pRTKPage, short usIndex) => Handle(() => UnSafe.rtk.RTKPageRgnNGet(new IntPtr(pRTKPage), usIndex));

            public static short RTKPageRgnTotalGet(int pRTKPage) => Call(() => UnSafe.rtk.RTKPageRgnTotalGet(new IntPtr(pRTKPage)));

            public static int RTKRgnLineNGet(int pRTKRgn, short usIndex) => Handle(() => UnSafe.rtk.RTKRgnLineNGet(new IntPtr(pRTKRgn), usIndex));

            public static short RTKRgnLineTotalGet(int pRTKRgn) => Call(() => UnSafe.rtk.RTKRgnLineTotalGet(new IntPtr(pRTKRgn)));
        }
    }
}
