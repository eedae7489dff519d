namespace IXVARO.Licensing.Sentinel.Ems.Activation
{
    /// <summary>
    /// This is the top level class for bulk activation of products using the online user entitlement service (EID).
    /// This class represents the Bulk Activation xml node for bulk producr activation with online user entitlement (EID) para input.
    /// Bulk Activation requires a number of input parameters for the server to process the request for activation of a users products.
    /// </summary>
    internal sealed record BulkActivation
    {
        #region Properties
        /// <summary>
        /// The activationAttributes class represents the top level xml node for activation attributes that have been associated
        /// to the license for the activation.
        /// </summary>
        public ActivationAttributes ActivationAttributes { get; set; }
        /// <summary>
        /// The activationProductKeys class represents the top level xml node for all license entitlements available for activation.
        /// </summary>
        public ActivationProductKeys ActivationProductKeys { get; set; }
        #endregion

        /// <summary>
        /// This ctor for bulkactivation sets the license level activationAttributes and productKeyEntitlements for the activation request
        /// </summary>
        public BulkActivation()
        {
            // Both children are created here so ToString never meets a null child; an empty
            // request still renders the two wrapper elements.
            ActivationAttributes = new ActivationAttributes();
            ActivationProductKeys = new ActivationProductKeys();
        }

        /// <summary>
        /// The ToString method override will return a string implementation of the xml for the bulkactivation class.
        /// </summary>
        public override string ToString()
        {
            // Product keys are emitted before attributes, so this order is the element order the
            // server receives. Values are interpolated without XML escaping, so a name or comment
            // holding "<" or "&" yields malformed XML.
            return $"<bulkActivation>{ActivationProductKeys}{ActivationAttributes}</bulkActivation>";
        }
    }
}
