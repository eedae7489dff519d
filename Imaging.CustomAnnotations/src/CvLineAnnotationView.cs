using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;
using Vintasoft.Imaging.Annotation.UI;
using Vintasoft.Imaging.Annotation.UI.VisualTools.UserInteraction;
using Vintasoft.Imaging.Utils;
using Vintasoft.Imaging.UI.VisualTools.UserInteraction;


namespace Imaging.CustomAnnotations
{
    /// <summary>
    /// Line annotation view (with changed containment check distance).
    /// </summary>
    /// <remarks>
    /// For more information on custom annotations development please read this help topic:<br/>
    /// http://www.vintasoft.com/docs/vs-imaging-dotnet/Annotations-CustomAnnotations.html
    /// </remarks>
    public class CvLineAnnotationView : LineAnnotationView
    {
        #region Properties

        /// <summary>
        /// Gets the distance, within which point is assumed to lie on the figure.
        /// </summary>
        protected override float ContainmentCheckDistance
        {
            get
            {
                // This is a constant, so every instance uses the same small hit tolerance, and the
                // line responds only when the pointer is within 1.5 units of it.
                return 1.5f;
            }
        }

        #endregion



        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CvLineAnnotationView"/> class.
        /// </summary>
        /// <param name="annotationData">Line annotation data.</param>
        public CvLineAnnotationView(LineAnnotationData annotationData)
            : base(annotationData)
        {
        }

        #endregion
    }
}
