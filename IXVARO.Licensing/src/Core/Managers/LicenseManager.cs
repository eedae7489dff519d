using System;
using System.Collections.Generic;
using IXVARO.Licensing.Models;
using IXVARO.Licensing.Services.Feature;

namespace IXVARO.Licensing.Core.Managers
{
    /// <summary>
    /// License manager bound to one license server. Its license model reports a failed validation
    /// back here, and that is raised as ConnectionLost.
    /// </summary>
    internal class LicenseManager : ILicenseManager, IConnectionLostCallback
    {
        private const string DefaultVersion = "";
        private readonly IConnectionModel ConnectionModel;
        private readonly IFeatureListModel FeatureListModel;
        private readonly ILicenseModel LicenseModel;
        private readonly string LicenseServer;

        public LicenseManager(string licenseServer, IConnectionModel connectionModel,
            IFeatureListModel featureListModel, ILicenseModelFactory licenseModelFactory)
        {
            LicenseServer = licenseServer;
            ConnectionModel = connectionModel;
            FeatureListModel = featureListModel;
            // Passing this lets the model call OnConnectionLost. It runs before the constructor
            // returns, so no ConnectionLost handler can be attached yet.
            LicenseModel = licenseModelFactory.Create(this);
        }

        public event EventHandler<ConnectionLostEventArgs> ConnectionLost;

        /// <summary>
        /// Points the licensing client at this manager's server.
        /// </summary>
        internal void SetupConnection()
        {
            ConnectionModel.Connect(LicenseServer);
        }

        public bool CanConnect()
        {
            return ConnectionModel.CanConnect(LicenseServer);
        }

        public IEnumerable<FeatureInfo> GetAllFeatures()
        {
            return FeatureListModel.GetAllFeatures();
        }

        public FeatureInfo GetFeature(string featureName)
        {
            return FeatureListModel.GetFeature(featureName);
        }

        public void CheckOut(string featureName)
        {
            // Every check-out passes DefaultVersion, and CheckIn passes no version at all.
            LicenseModel.CheckOut(LicenseServer, featureName, DefaultVersion);
        }

        public void CheckIn(string featureName)
        {
            LicenseModel.CheckIn(LicenseServer, featureName);
        }

        public bool AreLicensesValid()
        {
            return LicenseModel.AreCheckedOutLicensesValid(LicenseServer);
        }

        public void OnConnectionLost()
        {
            // With no subscribers the failure is dropped. The null-conditional reads the event
            // once, so a handler removed meanwhile does not cause a null call.
            ConnectionLost?.Invoke(this, new ConnectionLostEventArgs());
        }

        public void Dispose()
        {
            // Checks in by server, not by feature, so everything the model holds for LicenseServer
            // is returned.
            LicenseModel.CheckInAll(LicenseServer);
        }
    }
}
