// Stand-in for VintaSoft's Tesseract OCR engine. The engine runs the native Tesseract library
// found in its binaries folder; no Tesseract binary exists here, so Init reports that no engine
// is available and nothing is recognized.
using System.Collections.Generic;
using Vintasoft.Imaging.Ocr.Results;

namespace Vintasoft.Imaging.Ocr.Tesseract
{
    public class TesseractOcrSettings : OcrEngineSettings
    {
        public TesseractOcrSettings(params OcrLanguage[] languages) : base(languages) { }
    }

    public class TesseractOcr : OcrEngine
    {
        public TesseractOcr(string binariesPath) { BinariesPath = binariesPath; }

        public string BinariesPath { get; }

        public override void Init(OcrEngineSettings settings)
            => throw new OcrException($"Tesseract OCR engine is not available: no Tesseract binaries in '{BinariesPath}'.");

        public override OcrPage Recognize(VintasoftImage image, IList<RecognitionRegion> regions)
            => throw new OcrException("Tesseract OCR engine is not initialized.");
    }
}
