using System.Collections.Generic;

namespace IXVARO.Licensing.Core.Features
{
    /// <summary>
    /// The features a license server offers; a lookup gives null for a feature it does not have.
    /// </summary>
    public interface IFeatureList
    {
        IEnumerable<FeatureInfo> GetAllFeatures();

        FeatureInfo GetFeature(string featureName);

        FeatureInfo GetFeature(string featureName, string featureVersion);
    }
}
