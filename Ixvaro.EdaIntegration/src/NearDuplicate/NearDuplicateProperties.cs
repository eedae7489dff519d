/*
 * Editable copy of the case's near-duplicate settings. It holds a comparison threshold checked
 * against the range 60 to 99, and an on/off switch that the case stores as a process delay.
 */
using Ixvaro.EdaIntegration.Case;
using EdaIntegrationContract;
using EdaIntegrationContract.NearDuplicate;
using IXVARO.Eda;

namespace Ixvaro.EdaIntegration.NearDuplicate
{
    public class NearDuplicateProperties : CasePropertiesGroup, INearDuplicateProperties
    {
        #region ctor
        internal NearDuplicateProperties(CaseProperties caseProperties)
        {
            NearDupeComparisonThreshold = caseProperties.NearDupeComparisonThreshold;
            // Any delay other than StartAutomatically reads as disabled, and saving writes
            // WaitForUser back, so such a value does not survive a round trip.
            NearDupeEnabled = caseProperties.NearDupeDelay == ProcessDelayActions.StartAutomatically;
        }
        #endregion ctor

        public IExcludedContentManager ExcludedContent { get; set; }

        #region Interface methods
        public int NearDupeComparisonThreshold
        {
            get{return _nearDupeComparisonThreshold;}
            set
            {
                // Assigning the current value returns before the range check. The backing field
                // starts at 0, so a case threshold of 0 loads without throwing while 50 throws; 60
                // and 99 pass, and 100 throws.
                if (value == _nearDupeComparisonThreshold) return;
                if (value < 60 || value > 99) { throw new EdaApiException("NearDupeComparisonThreshold value must be between 60 and 99"); }
                _nearDupeComparisonThreshold = value;
            }
        }

        public bool NearDupeEnabled { get; set; }
        #endregion Interface methods

        #region internal methods
        /// <summary>
        /// Writes both values unconditionally. NearDuplicateManager compares them with the case
        /// before it calls this method.
        /// </summary>
        internal override void CopyTo(CaseProperties caseProperties)
        {
            caseProperties.NearDupeComparisonThreshold = NearDupeComparisonThreshold;
            caseProperties.NearDupeDelay = NearDupeEnabled ? ProcessDelayActions.StartAutomatically : ProcessDelayActions.WaitForUser;
        }
        #endregion

        #region Fields
        private int _nearDupeComparisonThreshold;
        #endregion Fields
    }
}
