/*
 * Defines the COM-visible contract an OCR engine wrapper exposes: settings as ints and bools,
 * Supports flags for optional features, and descriptive info. It also gives COMCollection lists of
 * available choices and the Initialize, Recognize and Terminate operations. Initialize takes an
 * IOCRClient owner and returns a bool.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable 1574

namespace IxvaroOcrServer.Interfaces
{
    [ComVisible(true)]
    [Guid("92A64534-C127-4E84-BB70-AC50FE2C8D5B")]
    public interface IOCREngine
    {
        //Settings
        bool AutoDeskew { get; set; }
        int AutoRotate { get; set; }
        int ExportFormat { get; set; }
        int Language { get; set; }
        int PageLayout { get; set; }
        int PageQuality { get; set; }
        bool PageStampFlag { get; set; }
        int PageStampMode { get; set; }
        int PageStampPos { get; set; }
        string PageStampText { get; set; }
        bool RetainPictures { get; set; }
        bool RetainLayout { get; set; }
        bool PDFThumbnails { get; set; }
        bool WebOptimizedPDF { get; set; }
        /// <summary>
        /// EnablePdfOutput has no getter, so callers can set it but not read it back.
        /// </summary>
        bool EnablePdfOutput { set; }

        bool SupportsRetainLayout { get; }
        bool SupportsOptimizedPDF { get; }
        bool SupportsThumbnailPDF { get; }
        bool SupportsAutoDeskew { get; }

        //Info
        OcrEngines EngineID { get; }
        string Name { get; }
        bool Installed { get; }

        void SetTextOutput();
        /// <summary>
        /// nFormat is nullable and defaults to null, so IsText can be called with no argument.
        /// </summary>
        bool IsText(int? nFormat = null);

        COMCollection AutoRotateSettings { get; }
        COMCollection PageLayouts { get; }
        COMCollection PageQualities { get; }
        COMCollection ExportFormats { get; }
        COMCollection Languages { get; }
        string ExportExt { get; }
        string Version { get; }
        string AppDir { get; }
        COMCollection Properties { get; }

        //Operations
        bool Initialize(IOCRClient Owner);
        /// <summary>
        /// Only Source and nPages are required. InputData is a two-dimensional array marshalled as
        /// an array of wide-string pointers.
        /// </summary>
        void Recognize(string Source, int nPages, string Range="", [MarshalAs(UnmanagedType.LPArray, ArraySubType =UnmanagedType.LPWStr)]object[,] InputData=null, int PrevPage=0, bool ResumeFlag=false);
        void Terminate();

    }

    [ComVisible(true)]
    [Guid("7362CCF0-4303-41B3-91EA-96ED41311C09")]
    public enum OcrEngines
    {
        /// <summary>
        /// Values are single bits, so engines can be combined into a mask; for example, ABBYY |
        /// VINTASOFT gives 12.
        /// </summary>
        OCR_ENGINE_TEXTBRIDGE = 0x1,
        OCR_ENGINE_EXPERVISION = 0x2,
        OCR_ENGINE_ABBYY = 0x4,
        OCR_ENGINE_VINTASOFT = 0x8
    }

    public enum OcrSettingTypes
    {
        OCR_GENERAL,
        OCR_AUTO_ROTATE,
        OCR_LANGUAGE,
        OCR_OUTPUT_FORMAT,
        OCR_PAGE_LAYOUT,
        OCR_PAGE_QUALITY
    }
}
