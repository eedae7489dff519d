/*
 * Contract for listing all feature records and looking one up by name, optionally narrowed by
 * version.
 */
using IXVARO.Licensing.Core;
using System.Collections.Generic;

namespace IXVARO.Licensing.Models
{
    internal interface IFeatureListModel
    {
        IEnumerable<FeatureInfo> GetAllFeatures();

        FeatureInfo GetFeature(string featureName);

        FeatureInfo GetFeature(string featureName, string featureVersion);
    }
}
