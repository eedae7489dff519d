/*
 * Holds a case's import settings as an editable copy: the constructor reads them from the engine's
 * CaseProperties and CopyTo writes them back. MaxAnalysisAgents is stored in the case as a string
 * and converted to and from int on the way. Passwords are cleaned on every assignment and
 * MaxAnalysisAgents is range-checked, so bad values throw before they reach the case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EdaIntegrationContract;
using EdaIntegrationContract.Import;

using Ixvaro.EdaIntegration.Case;

namespace Ixvaro.EdaIntegration.Import
{
    public class ImportProperties : CasePropertiesGroup, IImportProperties
    {
        private int _maxAnalysisAgents;

        private IEnumerable<string> _passwords;

        // Ufdr/Ufed
        public bool UfdrImportChats { get; set; } = true;

        public bool UfdrImportCallLogs { get; set; } = true;

        public bool UfdrImportVoiceMails { get; set; } = true;

        public Int32 UfdrMaxAttachmentSizeMB { get; set; } = -1;

        internal ImportProperties(IXVARO.Eda.CaseProperties caseProperties)
        {
            ExpandCompoundDocuments = caseProperties.ExpandCompoundDocuments;
            ExtractCustomMetadataOffice = caseProperties.ExtractCustomMetadataOffice;
            ExtractExifMetadata = caseProperties.ExtractExifMetadata;
            AssignSuspectExtensions = caseProperties.AssignSuspectExtensions;
            // Goes through the setter, so the list arrives de-duplicated and without blank
            // entries.
            Passwords = caseProperties.Passwords;
            // MaxPasswords is read-only here and CopyTo does not write it back.
            MaxPasswords = caseProperties.MaxPasswords;
            // Goes through the setter: a stored value outside 0 to 999 makes the constructor
            // throw, and a non-numeric string throws in Convert.ToInt32.
            MaxAnalysisAgents = Convert.ToInt32(caseProperties.MaxAnalysisAgents);
            LanguageRecognitionEnabled = caseProperties.LanguageRecognitionEnabled;
            LanguageRecognitionCommonLanguages = caseProperties.LanguageRecognitionCommonLanguages;
            IdentifyHiddenText = caseProperties.IdentifyHiddenText;

            //Ufdr/Ufed
            UfdrImportChats = caseProperties.UfdrImportChats;
            UfdrImportCallLogs = caseProperties.UfdrImportCallLogs;
            UfdrImportVoiceMails = caseProperties.UfdrImportVoiceMails;
            UfdrMaxAttachmentSizeMB = caseProperties.UfdrMaxAttachmentSizeMB;
        }

        public bool AssignSuspectExtensions { get; set; }

        public bool ExpandCompoundDocuments { get; set; }

        public bool ExtractCustomMetadataOffice { get; set; }

        public bool ExtractExifMetadata { get; set; }

        public bool LanguageRecognitionCommonLanguages { get; set; }

        public bool LanguageRecognitionEnabled { get; set; }

        public bool IdentifyHiddenText { get; set; }


        public int MaxAnalysisAgents
        {
            get { return _maxAnalysisAgents; }
            set
            {
                // An unchanged value returns before the range check; since the field starts at 0,
                // assigning 0 always succeeds. Example: 8 is stored, while -1 or 1000 throws.
                if (value == _maxAnalysisAgents)
                {
                    return;
                }
                else if (value < 0 || value > 999)
                {
                    throw new EdaApiException("MaxAnalysisAgents value must be between 0 and 999");
                }
                else
                {
                    _maxAnalysisAgents = value;
                }
            }
        }

        public int MaxPasswords { get; }

        public IEnumerable<string> Passwords
        {
            get { return _passwords; }
            set
            {
                // Distinct runs before the blank filter and keeps the first of each repeat, so
                // ["a", "a", " ", "b"] becomes ["a", "b"]. The comparison is case-sensitive, so
                // "A" and "a" both stay. The result is a new List, not the caller's sequence.
                _passwords = value.Distinct().Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            }
        }

        internal override void CopyTo(IXVARO.Eda.CaseProperties caseProperties)
        {
            // Copied into a new list so the case does not share this object's list.
            caseProperties.Passwords = Passwords.ToList();
            caseProperties.MaxAnalysisAgents = MaxAnalysisAgents.ToString();
            caseProperties.ExtractCustomMetadataOffice = ExtractCustomMetadataOffice;
            caseProperties.ExtractExifMetadata = ExtractExifMetadata;
            caseProperties.AssignSuspectExtensions = AssignSuspectExtensions;
            caseProperties.IdentifyHiddenText = IdentifyHiddenText;
            caseProperties.ExpandCompoundDocuments = ExpandCompoundDocuments;
            caseProperties.LanguageRecognitionEnabled = LanguageRecognitionEnabled;
            caseProperties.LanguageRecognitionCommonLanguages = LanguageRecognitionCommonLanguages;

            //Ufdr/Ufed
            caseProperties.UfdrImportChats = UfdrImportChats;
            caseProperties.UfdrImportCallLogs = UfdrImportCallLogs;
            caseProperties.UfdrImportVoiceMails = UfdrImportVoiceMails;
            caseProperties.UfdrMaxAttachmentSizeMB = UfdrMaxAttachmentSizeMB;
        }
    }
}
