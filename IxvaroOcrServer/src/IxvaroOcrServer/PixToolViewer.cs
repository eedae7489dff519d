/*
 * Wraps PixTools image storage for the OCR server. It counts pages, splits multi-page images into
 * one TIFF per page, and re-encodes pages with a compression chosen from their color format. When
 * PixTools cannot open or validate a file, GetPageCount retries on a 24-bit copy made with
 * System.Drawing. Temporary file names are built from _rootFolder, which the constructor resolves
 * from the user TEMP variable. The caller owns the files these methods write and must delete them,
 * as OcrServer does with the list GetPageCount returns.
 */
using IxvaroOcrServer.Extentions;
using Microsoft.VisualBasic;
using PixTools;
using PixTools.PixCore;
using PixTools.PixImaging;
using PixTools.WinControls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using PixFileType = PixTools.PixFileType;

namespace IxvaroOcrServer
{
    public class PixToolViewer : PixView
    {

        /// <summary>
        /// Starts as a bare folder name and becomes a full path in CreateTempPath; output names in
        /// this class are built from it.
        /// </summary>
        private string _rootFolder = "xp_tmp_";
        public PixToolViewer()
        {
            // The library is registered in the constructor, before any method of this instance
            // opens a storage.
            PixTools.PixRegister.Register("ZalsaRen");
            CreateTempPath();
        }
        private void CreateTempPath()
        {
            // Reads the user-level TEMP variable rather than the process one. When it is missing
            // or empty, Path.GetTempPath is used instead; that path already ends in a separator,
            // so the concatenation gives <temp>\xp_tmp_.
            string tempPath = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.User);
            if (string.IsNullOrEmpty(tempPath))
            {
                _rootFolder = Path.Combine(Path.GetTempPath() + _rootFolder);
            }
            else
            {
                // Adds a trailing backslash when missing before combining, so both forms of TEMP
                // give <TEMP>\xp_tmp_.
                tempPath = tempPath.Trim().EndsWith("\\") ? tempPath : tempPath + "\\";
                _rootFolder = Path.Combine(tempPath, _rootFolder);
            }
            if (!Directory.Exists(_rootFolder))
                Directory.CreateDirectory(_rootFolder);
        }

        private PixImageStorage OpenStorage(string fileName)
        {
            PixImageStorage storage = null;
            try
            {
                // Matches any extension that contains .PDF in any letter case; only then is the
                // PDF read mode checked.
                if (Path.GetExtension(fileName).ToUpper().Contains(".PDF"))
                {
                    // PDF rendering is a process-wide setting on SupportedReadFormats. It is
                    // switched to image rendering only when nothing has set it yet, so a mode
                    // chosen elsewhere is kept.
                    if (PixImageStorage.SupportedReadFormats.PDFRendering.Rendering == PixPDFRendering.NotSet)
                    {
                        var readFormatsPDF = PixImageStorage.SupportedReadFormats.PDFRendering;
                        readFormatsPDF.Rendering = PixPDFRendering.PdfRenderingImage;
                        PixImageStorage.SupportedReadFormats.PDFRendering = readFormatsPDF;
                    }
                }
                storage = PixImageStorage.Open(fileName);
            }
            catch (Exception)
            {
                throw;
            }

            return storage;
        }

        /// <summary>
        /// Returns the page count of imageFile and sets fileList to the per-page files the caller
        /// should pass on and later delete. fileList is replaced with a new list on entry; if it is
        /// still empty on return, the caller should use imageFile itself for every page. splitFile
        /// only affects multi-page non-PDF files.
        /// </summary>
        public int GetPageCount(string imageFile, ref List<string> fileList, bool splitFile = false)
        {
            PixImageStorage pixStorage = null;
            var tempFile = string.Empty;
            try
            {
                fileList = null;
                fileList = new List<string>();
                try
                {
                    pixStorage = OpenStorage(imageFile);
                    string outMessage = string.Empty;
                    if (!ValidImage(ref pixStorage, ref outMessage))
                    {
                        throw new Exception(outMessage);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure to open or validate, including ValidImage returning false, falls
                    // back to a 24-bit copy; if no copy can be made, the original exception is
                    // rethrown.
                    tempFile = Convert32Bitto24BitImage(imageFile);
                    if (!string.IsNullOrEmpty(tempFile))
                    {
                        pixStorage = OpenStorage(tempFile);
                    }
                    else throw ex;
                }
                int pageCount = pixStorage.Images.Count;
                // The extension is compared exactly here, so a PDF is never split, while a
                // three-page TIFF yields three single-page files.
                if (splitFile && pageCount > 1 && Path.GetExtension(imageFile).ToUpper() != ".PDF")
                {
                    fileList = SplitFile(pixStorage);
                    // Once the split files exist, the converted copy is no longer needed and is
                    // deleted.
                    if (fileList.Count > 0 && !string.IsNullOrEmpty(tempFile))
                    {
                        ExtendedFile.Delete(tempFile, false);
                    }
                }
                // If no split happened but a converted copy exists, every page points at that
                // copy; a three-page file gives [copy, copy, copy].
                if (fileList.Count == 0 && !string.IsNullOrEmpty(tempFile))
                {
                    fileList = Enumerable.Repeat(tempFile, pageCount).ToList();
                }
                pixStorage.CloseFile();
                return pageCount;
            }
            finally
            {
                if (pixStorage != null)
                {
                    pixStorage.Dispose();
                }
            }
        }

        /// <summary>
        /// Rejects storage whose file type is None or whose first page cannot be read; reading
        /// Width only serves as a probe. On rejection the storage is closed and disposed, so the
        /// caller must not reuse it. errorMsg is set only when an exception occurred.
        /// </summary>
        private bool ValidImage(ref PixImageStorage stg, ref string errorMsg)
        {
            bool isTrue = true;
            try
            {
                if (stg.FileType == PixFileType.None)
                {
                    isTrue = false;
                    stg.CloseFile();
                    stg.Dispose();
                    return isTrue;
                }

                int width = stg.Images[0].Width;
            }
            catch (Exception ex)
            {
                stg.CloseFile();
                stg.Dispose();
                errorMsg = ex.Message;
                isTrue = false;
            }


            return isTrue;
        }

        /// <summary>
        /// Returns true for every message without examining errMsg.
        /// </summary>
        private bool EligibleForReprocessing(string errMsg)
        {
            return true;
        }

        /// <summary>
        /// Writes each page to its own TIFF named &lt;_rootFolder&gt;\&lt;guid&gt;_NNN.tif, with a
        /// 1-based index padded to three digits, so page 7 becomes ..._007.tif. The color format
        /// and compression are read from the first page and applied to all pages. Any exception
        /// returns an empty list, which GetPageCount treats as no split.
        /// </summary>
        private List<string> SplitFile(PixImageStorage ocrStorage)
        {
            int noOfPages = 0;
            List<string> tempFileList = new List<string>();
            string prefixFile = string.Empty;
            PixImage image = null;
            try
            {
                noOfPages = ocrStorage.Images.Count;
                prefixFile = _rootFolder + "\\" + Guid.NewGuid().ToString();
                for (int i = 1; i <= noOfPages; i++)
                {
                    string outFile = prefixFile + "_" + i.ToString().PadLeft(3, '0') + ".tif";
                    ColorFormat color = ocrStorage.Images[0].StorageInformation.OriginalCompressionSettings.ColorFormat;
                    PixPhotometric editSource = ocrStorage.Images[0].StorageInformation.OriginalCompressionSettings.ColorFormat.Photometric;
                    PixCompression compression = ocrStorage.Images[0].StorageInformation.OriginalCompressionSettings.Compression;
                    // Convert yCbCr image to RGB
                    if (editSource == PixPhotometric.YCbCr || editSource == PixPhotometric.Rgb)
                    {
                        // Sources with YCbCr or RGB photometric interpretation are both written as
                        // plain RGB.
                        color = ColorFormat.Rgb;
                    }
                    // May change both color and compression to a pair the multi-page TIFF writer
                    // supports.
                    compression = GetSupportingFormat(PixFileType.TiffMultiPage, ref color, compression);
                    PixCompressionSettings settings = new PixCompressionSettings(encodeTo: color, compression: compression);
                    image = ocrStorage.Images[i - 1];
                    PixImageStorage.Save(image, PixFileType.TiffMultiPage, outFile, settings, OpenFileMode.TiffBigEndian);
                    // Each page is disposed right after it is saved; the catch disposes the page
                    // in progress if saving failed.
                    image.Dispose();
                    tempFileList.Add(outFile);
                }
            }
            catch (Exception)
            {
                if (image != null && !image.IsDisposed)
                {
                    image.Dispose();
                }
                tempFileList = null;
                tempFileList = new List<string>();
            }
            return tempFileList;
        }

        /// <summary>
        /// Picks a compression the writer supports for fileType and adjusts color through ref when
        /// needed. It first tries the current color; if that color lists no compressions, it
        /// switches to the first supported color format. If no color formats exist at all, it falls
        /// back to RGB with LZW. TiffCcitt1d is returned only when the switched color also lists no
        /// compressions.
        /// </summary>
        private PixCompression GetSupportingFormat(PixFileType fileType, ref ColorFormat color, PixCompression compression)
        {
            PixCompression _baseCompression = PixCompression.TiffCcitt1d;
            Compressions _compressions = PixImageStorage.SupportedWriteFormats.GetCompressions(fileType, color);
            if (GetSupportedCompression(_compressions, ref compression))
            {
                _baseCompression = compression;
            }
            else
            {
                ColorFormats _colorFormats = PixImageStorage.SupportedWriteFormats.GetColorFormats(fileType);
                if (_colorFormats.Count > 0)
                {
                    color = _colorFormats.FirstOrDefault().Key;
                    _compressions = PixImageStorage.SupportedWriteFormats.GetCompressions(fileType, color);
                    if (GetSupportedCompression(_compressions, ref compression))
                    {
                        _baseCompression = compression;
                    }
                }
                else
                {
                    color = ColorFormat.Rgb;
                    _baseCompression = PixCompression.TiffLzw;
                }
            }

            return _baseCompression;
        }

        /// <summary>
        /// Returns false only for an empty list. Otherwise it keeps the requested compression when
        /// it is listed, or replaces it with the first listed key, so true does not mean the
        /// request was kept.
        /// </summary>
        private bool GetSupportedCompression(Compressions compressions, ref
                PixCompression compression)
        {
            if (compressions.Count > 0)
            {
                if (compressions.ContainsKey(compression))
                {
                    return true;
                }
                compression = compressions.FirstOrDefault().Key;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes one page (PageNum counts from 1) to a new file and returns its path. The name is
        /// _rootFolder followed directly by a six-digit page number, so page 12 gives
        /// &lt;TEMP&gt;\xp_tmp_000012.tif, beside the folder rather than inside it. Errors
        /// propagate after the finally block disposes everything opened.
        /// </summary>
        public string ResaveImage(string sImage, short PageNum, bool ForceGreyBlack = false)
        {
            string imageType;
            string strOut;
            PixImageStorage imagestrIn = null;
            PixImageStorage imagestrOut = null;
            PixImage imageToWrite = null;

            try
            {
                imagestrIn = OpenStorage(sImage);
                strOut = _rootFolder + string.Format("{0:000000}", PageNum);
                imageToWrite = imagestrIn.Images[PageNum - 1];
                var clrFormat = imageToWrite.StorageInformation.CompressionSettings.ColorFormat;

                // Black-and-white pages stay bilevel with CCITT Group 4. Grayscale pages are
                // widened to 8-bit and all other pages forced to RGB, and both are JPEG-compressed
                // inside a TiffMultiPage storage even though the name ends in .jpg.
                if (clrFormat == ColorFormat.BlackWhite0 || clrFormat == ColorFormat.BlackWhite1)
                {
                    imageType = ".tif";
                    imagestrOut = PixImageStorage.Create(strOut + imageType, PixFileType.TiffMultiPage);
                    imagestrOut.Append(imageToWrite, new PixCompressionSettings(clrFormat, PixCompression.TiffCcittGroup4));
                }
                else if (clrFormat == ColorFormat.Gray4White0 || clrFormat == ColorFormat.Gray4White1 ||
                            clrFormat == ColorFormat.Gray8White0 || clrFormat == ColorFormat.Gray8White1)
                {
                    imageType = ".jpg";
                    imagestrOut = PixImageStorage.Create(strOut + imageType, PixFileType.TiffMultiPage);
                    imagestrOut.Append(imageToWrite, new PixCompressionSettings(ColorFormat.Gray8White1, PixCompression.JpgBaselineWithYcbCr));
                }
                else
                {
                    imageType = ".jpg";
                    imagestrOut = PixImageStorage.Create(strOut + imageType, PixFileType.TiffMultiPage);
                    imagestrOut.Append(imageToWrite, new PixCompressionSettings(ColorFormat.Rgb, PixCompression.JpgBaselineWithYcbCr));
                }
                imagestrOut.CloseFile();
                imagestrIn.CloseFile();
                return strOut + imageType;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (imageToWrite != null && !imageToWrite.IsDisposed)
                {
                    imageToWrite.Dispose();
                }
                if (imagestrOut != null)
                {
                    imagestrOut.Dispose();
                }
                if (imagestrIn != null)
                {
                    imagestrIn.Dispose();
                }
            }
        }

        /// <summary>
        /// Copies every page of inputFile into one multi-page TIFF, using the same per-page color
        /// rules as ResaveImage. Any exception yields false instead of propagating.
        /// </summary>
        public bool SaveImageAsTIFF(string inputFile, string outputFile, int iIndex = 1)
        {
            int noOfPages;

            PixTools.PixImaging.PixImageStorage ocrWStorage = null;

            PixTools.PixImaging.PixImageStorage ocrStorage = null;

            PixImage pageImage = null;

            try
            {
                /*  Create source image storage for original image
                 *      and destination image storage for pixtool ocr results
                 */

                ocrStorage = OpenStorage(inputFile);

                noOfPages = ocrStorage.Images.Count;

                ocrWStorage = PixImageStorage.Create(outputFile, PixFileType.TiffMultiPage);

                /*  Loop through every page of the multi-tiff source image
                 *      and copy it to our destination image storage for processing
                 */
                for (int i = 1; i <= noOfPages; i++)
                {
                    #region Save Image

                    pageImage = (ocrStorage.Images[i - 1]);

                    var clrFormat = pageImage.StorageInformation.CompressionSettings.ColorFormat;

                    if (clrFormat == ColorFormat.BlackWhite0 || clrFormat == ColorFormat.BlackWhite1)
                    {
                        ocrWStorage.Append(pageImage, new PixCompressionSettings(clrFormat, PixCompression.TiffCcittGroup4));
                    }
                    else if (clrFormat == ColorFormat.Gray4White0 || clrFormat == ColorFormat.Gray4White1 ||
                                clrFormat == ColorFormat.Gray8White0 || clrFormat == ColorFormat.Gray8White1)
                    {
                        ocrWStorage.Append(pageImage, new PixCompressionSettings(ColorFormat.Gray8White1, PixCompression.JpgBaselineWithYcbCr));
                    }
                    else
                    {
                        ocrWStorage.Append(pageImage, new PixCompressionSettings(ColorFormat.Rgb, PixCompression.JpgBaselineWithYcbCr));
                    }

                    // Disposing each page inside the loop keeps only one page open at a time; the
                    // finally block covers a page left open by an exception.
                    pageImage.Dispose();


                    #endregion
                }
                ocrWStorage.CloseFile();
                ocrStorage.CloseFile();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (pageImage != null && !pageImage.IsDisposed)
                {
                    pageImage.Dispose();
                }
                if (ocrWStorage != null)
                {
                    ocrWStorage.Dispose();
                }

                if (ocrStorage != null)
                {
                    ocrStorage.Dispose();
                }
            }
        }


        /// <summary>
        /// Redraws the image into a 24-bit RGB bitmap with the same size and resolution and saves
        /// it under _rootFolder with a GUID name. It returns that path, or an empty string on any
        /// failure. The encoder is chosen by MIME type from GetImageType, e.g. .tif maps to
        /// image/tiff; when no encoder matches, the first installed encoder is used.
        /// </summary>
        private string Convert32Bitto24BitImage(string fileName)
        {
            System.Drawing.Bitmap bit32 = null;
            string imageType = string.Empty;
            System.Drawing.Bitmap bit24 = null;
            ImageCodecInfo myImageCodecInfo = null;
            var tempFilePath = string.Empty;
            Encoder myEncoder = Encoder.SaveFlag;
            try
            {
                bit32 = new System.Drawing.Bitmap(fileName);
                imageType = GetImageType(fileName);
                // An unrecognized extension gets a .tif name.
                tempFilePath = _rootFolder + "\\" + System.Guid.NewGuid().ToString() + (string.IsNullOrEmpty(imageType) ? ".tif" : "." + imageType);
                bit24 = new System.Drawing.Bitmap(bit32.Size.Width, bit32.Size.Height, PixelFormat.Format24bppRgb);
                bit24.SetResolution(bit32.HorizontalResolution, bit32.VerticalResolution);
                Graphics g = Graphics.FromImage(bit24);
                g.DrawImage(bit32, 0, 0);
                g.Dispose();
                //Get the encoder for the image type.
                myImageCodecInfo = ImageCodecInfo.GetImageEncoders().Where((ie) => ie.MimeType == "image/" + imageType).FirstOrDefault();
                myImageCodecInfo = myImageCodecInfo ?? ImageCodecInfo.GetImageEncoders().Select((ie) => ie).FirstOrDefault();

                //Set the save flag.
                EncoderParameters myEncoderParameters = new EncoderParameters(1);
                myEncoderParameters.Param[0] = new EncoderParameter(myEncoder, 18L);
                //Save the bitmap with the temporary file name.
                bit24.Save(tempFilePath, myImageCodecInfo, myEncoderParameters);

            }
            catch (Exception)
            {
                tempFilePath = string.Empty;
            }
            finally
            {
                if (bit32 != null)
                {
                    bit32.Dispose();
                }
                if (bit24 != null)
                {
                    bit24.Dispose();
                }
            }
            return tempFilePath;
        }

        /// <summary>
        /// Maps a file extension to the MIME subtype used in the encoder lookup. Any other
        /// extension, including .jpeg, returns an empty string, which makes the caller use a .tif
        /// name and the fallback encoder.
        /// </summary>
        private string GetImageType(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLower())
            {
                case ".tiff":
                case ".tif":
                    return "tiff";
                case ".jpg":
                    return "jpeg";
                case ".bmp":
                    return "bmp";
                case ".png":
                    return "png";
                default:
                    return string.Empty;
            }
        }
    }
}
