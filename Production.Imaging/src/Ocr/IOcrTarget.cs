/*
 * Disposable contract that runs OCR over an image collection into a target file.
 */
using Production.Imaging.Common.Models;
using System;
using Vintasoft.Imaging;

namespace Production.Imaging.Ocr
{
    internal interface IOcrTarget : IDisposable
    {
        void Execute(string targetFileName, ImageCollection collection, OcrOptions options);
    }
}
