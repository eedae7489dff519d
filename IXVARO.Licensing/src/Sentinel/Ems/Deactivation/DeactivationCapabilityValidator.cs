namespace IXVARO.Licensing.Sentinel.Ems.Deactivation
{
    using Core.Features;
    using System.Linq;
    using Services.Deactivation;

    /// <summary>
    /// Provides an implementation of <see cref="IDeactivationCapabilityValidator"/>
    /// </summary>
    public class DeactivationCapabilityValidator : IDeactivationCapabilityValidator
    {
        private readonly IFeatureList FeatureList;

        /// <summary>
        /// Instantiates new instance of <see cref="DeactivationCapabilityValidator"/>.
        /// </summary>
        /// <param name="featureList"> The list of features to find features being used.<see cref="IFeatureList"/></param>
        public DeactivationCapabilityValidator(IFeatureList featureList)
        {
            this.FeatureList = featureList;
        }

        /// <summary>
        /// Checks to see if any of the features is being used.
        /// </summary>
        /// <returns>True if no feature is in use; otherwise false.</returns>
        public bool CanDeactivate()
        {
            // This is true when the feature list is empty. A single feature with a nonzero
            // LicensesInUse blocks deactivation, so a negative count blocks it too.
            return this.FeatureList.GetAllFeatures().All(f => f.LicensesInUse == 0);
        }
    }
}
