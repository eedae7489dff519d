using System;
using System.Collections.Generic;
using System.IO;

namespace OutsideIn.Annotations
{
    /// <summary>
    /// Export/Job Annotations are supported via the IAnnotatable interface.
    /// </summary>
    public interface IAnnotatable
    {
        /// <summary>
        /// Add an area highlight annotation with no comment to the output.
        /// </summary>
        /// <param name="HiliteAreaAnno">The highlight area annotation.</param>
        /// <exception cref="AnnotationsNotConfiguredException">Thrown if Output Annotations is not
        /// configured for the exporter.</exception>
        /// <exception cref="HighLightException">Thrown if the highlight cannot be
        /// added to the export.</exception>
        void AddAreaHighlight(HighlightAreaAnnotation HiliteAreaAnno);

        /// <summary>
        /// Add an area highlight annotation with a comment to the output.
        /// </summary>
        /// <param name="HiliteAreaAnno">The highlight area annotation.</param>
        /// <param name="Comment">The text of the comment.</param>
        /// <exception cref="AnnotationsNotConfiguredException">Thrown if Output Annotations is not
        /// configured for the exporter.</exception>
        /// <exception cref="HighLightException">Thrown if the highlight cannot be
        /// added to the export.</exception>
        void AddAreaHighlight(HighlightAreaAnnotation HiliteAreaAnno, String Comment);

        /// <summary>
        /// Add an area highlight annotation with keyvalue data to the output.
        /// </summary>
        /// <param name="HiliteAreaAnno">The highlight area annotation.</param>
        /// <param name="Properties">The keyvalue pair data.</param>
        /// <exception cref="AnnotationsNotConfiguredException">Thrown if Output Annotations is not
        /// configured for the exporter.</exception>
        /// <exception cref="HighLightException">Thrown if the highlight cannot be
        /// added to the export.</exception>
        void AddAreaHighlight(HighlightAreaAnnotation HiliteAreaAnno, Dictionary<string, string> Properties);

        /// <summary>
        /// Add an area highlight annotation with keyvalue data and a comment to the output.
        /// </summary>
        /// <param name="HiliteAreaAnno">The highlight area annotation.</param>
        /// <param name="Comment">The text of the comment</param>
        /// <param name="Properties">The keyvalue pair data.</param>
        /// <exception cref="AnnotationsNotConfiguredException">Thrown if Output Annotations is not
        /// configured for the exporter.</exception>
        /// <exception cref="HighLightException">Thrown if the highlight cannot be
        /// added to the export.</exception>
        void AddAreaHighlight(HighlightAreaAnnotation HiliteAreaAnno, String Comment, Dictionary<string, string> Properties);

        /// <summary>
        /// Adds a stamp annotation(an image) without comment.
        /// </summary>
        /// <param name="StampAnno">The stamp annotation.</param>
        /// <exception cref="AnnotationsNotConfiguredException">Thrown if Output Annotations is not
        /// configured for the exporter.</exception>
        /// <exception cref="StampAnnotationException">Thrown if the stamp annotation
        /// cannot be added to the export.</exception>
        void AddStampAnnotation(StampAnnotation StampAnno);

        /// <summary>
        /// Adds a stamp annotation(an image) with comment.
        /// </summary>
        /// <param name="StampAnno">The stamp annotation.</param>
        /// <param name="Comment">The text of the comment.</param>
        /// <exception cref="AnnotationsNotConfiguredException">Thrown if Output Annotations is not
        /// configured for the exporter.</exception>
        /// <exception cref="StampAnnotationException">Thrown if the stamp annotation
        /// cannot be added to the export.</exception>
        void AddStampAnnotation(StampAnnotation StampAnno, String Comment);

        /// <summary>
        /// Adds a stamp annotation(an image) with KeyValue Pair data and without comment.
        /// </summary>
        /// <param name="StampAnno">The stamp annotation.</param>
        /// <param name="Properties">The keyvalue pair data.</param>
        /// <exception cref="AnnotationsNotConfiguredException">Thrown if Output Annotations is not
        /// configured for the exporter.</exception>
        /// <exception cref="StampAnnotationException">Thrown if the stamp annotation
        /// cannot be added to the export.</exception>
        void AddStampAnnotation(StampAnnotation StampAnno, Dictionary<string, string> Properties);

        /// <summary>
        /// Adds a stamp annotation(an image) with KeyValue Pair data and comment.
        /// </summary>
        /// <param name="StampAnno">The stamp annotation.</param>
        /// <param name="Comment">The text of the comment.</param>
        /// <param name="Properties">The keyvalue pair data.</param>
        /// <exception cref="AnnotationsNotConfiguredException">Thrown if Output Annotations is not
        /// configured for the exporter.</exception>
        /// <exception cref="StampAnnotationException">Thrown if the stamp annotation
        /// cannot be added to the export.</exception>
        void AddStampAnnotation(StampAnnotation StampAnno, String Comment, Dictionary<string, string> Properties);

        /// <summary>
        /// Adds one or more stamp images tagging them to this exporter, by using a Dictionary of Names and FileInfo.
        /// </summary>
        /// <param name="stamps"></param>
        void AddStampImage(Dictionary<string, System.IO.FileInfo> stamps);

        /// <summary>
        /// Adds one or more stamp images tagging them to this exporter,by using a Dictionary of Names and Uri.
        /// </summary>
        /// <param name="stamps"></param>
        void AddStampImage(Dictionary<string, Uri> stamps);


        /// <summary>
        /// Adds a text highlight without comment.
        /// </summary>
        /// <param name="textanno">Text Annotation containing the text being highlighted.</param>
        /// <exception cref="AnnotationsNotConfiguredException">Thrown if Output Annotations is not
        /// configured for the exporter.</exception>
        /// <exception cref="HighLightException">Thrown if the highlight cannot be
        /// added to the export.</exception>
        void AddTextHighlight(HighlightTextAnnotation textanno);

        /// <summary>
        /// Adds a text highlight with comment.
        /// </summary>
        /// <param name="textanno">Text Annotation containing the text being highlighted.</param>
        /// <param name="Comment">The text of the comment.</param>
        /// <exception cref="AnnotationsNotConfiguredException">Thrown if Output Annotations is not
        /// configured for the exporter.</exception>
        /// <exception cref="HighLightException">Thrown if the highlight cannot be
        /// added to the export.</exception>
        void AddTextHighlight(HighlightTextAnnotation textanno, String Comment);

        /// <summary>
        /// Adds a text highlight with KeyvaluePair data and without comment.
        /// </summary>
        /// <param name="textanno">Text Annotation containing the text being highlighted.</param>
        /// <param name="Properties">The keyvalue pair data.</param>
        /// <exception cref="AnnotationsNotConfiguredException">Thrown if Output Annotations is not
        /// configured for the exporter.</exception>
        /// <exception cref="HighLightException">Thrown if the highlight cannot be
        /// added to the export.</exception>
        void AddTextHighlight(HighlightTextAnnotation textanno, Dictionary<string, string> Properties);

        /// <summary>
        /// Adds a text highlight with KeyvaluePair data and with comment.
        /// </summary>
        /// <param name="textanno">Text Annotation containing the text being highlighted.</param>
        /// <param name="Comment">The text of the comment.</param>
        /// <param name="Properties">The keyvalue pair data.</param>
        /// <exception cref="AnnotationsNotConfiguredException">Thrown if Output Annotations is not
        /// configured for the exporter.</exception>
        /// <exception cref="HighLightException">Thrown if the highlight cannot be
        /// added to the export.</exception>
        void AddTextHighlight(HighlightTextAnnotation textanno, String Comment, Dictionary<string, string> Properties);

        /// <summary>
        /// Applies a json array of highlight data to the export.
        /// </summary>
        /// <param name="HiliteJsonData">JSON Data</param>
        void ApplyHighlights(string HiliteJsonData);

        /// <summary>
        /// This will redact the text between the two locations given in RedactAnnotation.
        /// </summary>
        /// <param name="RedactAnno">RedactAnnotation containing the ACCStart(upper left corner) and ACCEnd(bottom right corner), 
        /// also contains other properties like Label, Comment and Keyvalue Pair data.</param>
        void RedactText(RedactAnnotation RedactAnno);
    }
}
