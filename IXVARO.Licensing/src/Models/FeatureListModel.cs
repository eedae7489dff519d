/*
 * Forwards feature queries to the injected feature list without filtering or reshaping the
 * FeatureInfo objects it returns.
 */
using IXVARO.Licensing.Core;
using IXVARO.Licensing.Core.Features;
using System.Collections.Generic;

namespace IXVARO.Licensing.Models
{
    internal class FeatureListModel : IFeatureListModel
    {
        private readonly IFeatureList FeatureList;

        public FeatureListModel(IFeatureList featureList)
        {
            FeatureList = featureList;
        }

        public IEnumerable<FeatureInfo> GetAllFeatures()
        {
            return FeatureList.GetAllFeatures();
        }

        public FeatureInfo GetFeature(string featureName)
        {
            return FeatureList.GetFeature(featureName);
        }

        /// <summary>
        /// Narrows the lookup to one version of the named feature; the single-argument overload
        /// leaves version choice to the feature list.
        /// </summary>
        public FeatureInfo GetFeature(string featureName, string featureVersion)
        {
            return FeatureList.GetFeature(featureName, featureVersion);
        }
    }
}
