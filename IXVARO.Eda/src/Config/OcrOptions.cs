namespace IXVARO.Eda.Config
{
    // The case's default OCR settings. The numbers are the option values the OCR engines list
    // first (auto-rotate on, auto-detected page layout, normal page quality: 1 in each engine).

    public enum OcrRotationOptions
    {
        DetectAndCorrect = 1
    }

    public enum OcrLanguageIdentificationOptions
    {
        EnglishOptional = 1
    }

    public enum OcrPageLayoutRecognitionOptions
    {
        Auto = 1
    }

    public enum OcrPageQualityOptions
    {
        Balanced = 1
    }
}
