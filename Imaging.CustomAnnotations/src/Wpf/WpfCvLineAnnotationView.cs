using Vintasoft.Imaging.Annotation;
using Vintasoft.Imaging.Annotation.Wpf.UI;

namespace Imaging.CustomAnnotations.Wpf
{
    /// <summary>
    /// Line annotation view with a reduced containment check distance.
    /// </summary>
    public class WpfCvLineAnnotationView : WpfLineAnnotationView
    {

        #region Properties

        /// <summary>
        /// Gets a value indicating whether a point can be considered near an annotation view.
        /// </summary>
        protected override double ContainmentCheckDistance
        {
            get
            {
                // A small 1.5 hit distance, so clicks near a line are less likely to select it
                // over objects beneath.
                return 1.5;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="WpfCvLineAnnotationView"/> class.
        /// </summary>
        /// <param name="annData">The annotation data.</param>
        public WpfCvLineAnnotationView(LineAnnotationData annData) : 
            base(annData)
        { }
        #endregion



    }
}
