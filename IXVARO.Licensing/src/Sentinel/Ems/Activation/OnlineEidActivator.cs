using System.Xml.Linq;
using System.Xml.XPath;
using IXVARO.Licensing.Sentinel.Ems.Activation;
using IXVARO.Licensing.Sentinel.Ems.Parsers;
using IXVARO.Licensing.Sentinel.Rms.LockCode;

namespace IXVARO.Licensing.Sentinel.Ems.Activation
{
    /// <summary>
    /// The OnlineEidActivator class activates the end user products to the specified license via the EMS server, EID Requests.
    /// </summary>
    internal class OnlineEidActivator : OnlineEidActivityBase, IOnlineEidActivator
    {
        #region Private Members

        /// <summary>
        /// Set only by the constructor; a null generator passed in fails only when ActivateEid
        /// runs.
        /// </summary>
        private readonly ILockCodeGenerator LockCodeGenerator=null;

        #endregion

        #region Constructor

        /// <summary>
        /// Overloaded constructor for activation of OnlineEid producs, which sets the emsCore, the lock code generator
        /// and the response reader.
        /// </summary>
        public OnlineEidActivator(IEmsCore emsCore, ILockCodeGenerator lockCodeGenerator, IEmsResponseReader responseReader) : base(emsCore, responseReader) 
        {
            LockCodeGenerator = lockCodeGenerator;           
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method gets user entitlement products, or EID products, and activates them with the lock code of the machine.
        /// Returns the completed product activation license string.
        /// </summary>
        /// <param name="licenseKey"></param>
        /// <returns></returns>
        public string ActivateEid(string licenseKey)
        {
            // First request product key entitlements for the Online Entitlement product to be activated
            XDocument prodIdResponse = EmsCore.GetProductIds(licenseKey);

            // Get product key entitlement values from the response xml
            var entitlementProductKeys = ResponseReader.GetEntitlementProductKeys(prodIdResponse);

            // We've got id of our product(s), now lets activate them, need a lockcode with the hostid of the machine.
            string lockCode =  LockCodeGenerator.Generate();

            // The lock code must be generated before this call because the activation binds the
            // entitlements to this machine. The same licenseKey used for the product-id lookup is
            // passed again here.
            var bulkActivationResp= EmsCore.BulkActivateProducts(licenseKey, lockCode, entitlementProductKeys);

            // Activation complete now get the license from the response xml.
            var activationLicense = ResponseReader.GetLicenseString(bulkActivationResp);

            // No step catches exceptions, so a failure in any of the four calls propagates to the
            // caller and no license is returned.
            return activationLicense;
        }

        #endregion
    }
}
