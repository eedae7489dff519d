/*
 * Declares the engine's file kinds, result codes and resizing type choices.
 */
namespace ResizingEngine;

public enum FileType { Pdf, Tiff, Other };
public enum ResizingErrorCodes { AllPagesResized, SomePagesResized, ResizeNotRequired, Exception, Canceled, UnknownError, ResizeJpegError };
/// <summary>
/// Member order sets the integers passed to ResizingOptions: 0 is None, 8 is
/// ElevenBySeventeenAndFitToPage.
/// </summary>
internal enum ResizingTypes { None, EightFiveByEleven, ElevenBySeventeen, KeepImageSize, FitToPage, EightFiveByElevenAndKeepImageSize, ElevenBySeventeenAndKeepImageSize, EightFiveByElevenAndFitToPage, ElevenBySeventeenAndFitToPage };
