/*
 * Snapshot of four general case properties taken when constructed. Only IxvaroCaseDir and
 * TimeZoneId can be set, and CopyTo writes just those two back. LockCaseSettings and
 * ProcessingSessionsEnabled therefore stay read-only. Case.UpdateProperties drives the write-back.
 */
using IXVARO.Eda;

namespace Ixvaro.EdaIntegration.Case
{
    public class GeneralCaseProperties : CasePropertiesGroup, EdaIntegrationContract.Case.IGeneralCaseProperties
    {
        internal GeneralCaseProperties(CaseProperties caseProperties)
        {
            IxvaroCaseDir = caseProperties.IxvaroCaseDir;
            TimeZoneId = caseProperties.TimeZoneId;
            LockCaseSettings = caseProperties.LockCaseSettings;
            ProcessingSessionsEnabled = caseProperties.ProcessingSessionsEnabled;
        }

        public string IxvaroCaseDir { get; set; }
        public bool LockCaseSettings { get; }
        public bool ProcessingSessionsEnabled { get; }
        public string TimeZoneId { get; set; }

        internal override void CopyTo(CaseProperties caseProperties)
        {
            caseProperties.IxvaroCaseDir = IxvaroCaseDir;
            caseProperties.TimeZoneId = TimeZoneId;
        }
    }
}
