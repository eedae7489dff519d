/*
 * Wraps a custodian record from the engine for the integration API, built either from an
 * import-set custodian (ImportCustodian) or from a custodian stored in the case. When built from
 * an ImportCustodian it keeps a reference, so renames made here also change that object.
 * ValidateName holds the name format rules that CustodianManager runs before its lookups.
 */
using System;
using System.IO;

using EdaIntegrationContract;
using EdaIntegrationContract.Import;

using IXVARO.Eda.Models.ImportSets;
using IXVARO.EdaData;

namespace Ixvaro.EdaIntegration.Import
{
    public class Custodian : ICustodian
    {
        private string _custodianName;
        private ImportCustodian _importCustodian;

        /// <summary>
        /// Used only by GetFakeCustodian; Id stays int.MinValue until the object initializer there
        /// sets it.
        /// </summary>
        internal Custodian()
        {
            Id = int.MinValue;
            _custodianName = string.Empty;

            LastUpdated = DateTime.MinValue;
            UfdrPhoneNumbers = string.Empty;
        }

        internal Custodian(ImportCustodian custodian)
        {
            Id = custodian.Id;
            _custodianName = custodian.Name;
            // Import-set custodians carry no modification time, so LastUpdated stays
            // DateTime.MinValue.
            LastUpdated = DateTime.MinValue;
            _importCustodian = custodian;
            UfdrPhoneNumbers = custodian.UfdrPhoneNumbers;
        }

        internal Custodian(IXVARO.EdaData.Custodian custodian)
        {
            Id = custodian.Id;
            _custodianName = custodian.Name;
            LastUpdated = custodian.LastMod;
            UfdrPhoneNumbers = custodian.UfdrPhoneNumbers;
        }

        public int Id { get; private set; }

        public DateTime LastUpdated { get; private set; }

        public string Name
        {
            get
            {
                return _custodianName;
            }
            set
            {
                _custodianName = value;

                // Only custodians built from an ImportCustodian copy the rename into that object;
                // the other forms change this wrapper alone.
                if (_importCustodian != null)
                {
                    _importCustodian.Name = value;
                }
            }
        }

        public string UfdrPhoneNumbers { get; set; }

        public static Custodian GetFakeCustodian(int id, string name)
        {
            return new Custodian() { Id = id, Name = name };
        }

        public static string ValidateName(string custodianName)
        {
            // Checks run in order and the first failure throws: "  Ann" fails the trim check, a
            // 51-character name fails the length check, and "A/B" fails the last check because '/'
            // is an invalid file name character.
            if (string.IsNullOrWhiteSpace(custodianName))
            {
                throw new EdaApiException("The custodian name provided is invalid.");
            }

            if (custodianName.Trim() != custodianName)
            {
                throw new EdaApiException("The custodian name cannot have leading or trailing white-space characters.");
            }

            if (custodianName.Length > 50)
            {
                throw new EdaApiException($"The custodian name must be {50} characters or less.");
            }

            if (custodianName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new EdaApiException("The custodian name cannot contain invalid path characters.");
            }

            return custodianName;
        }

        /// <summary>
        /// Equality is by Id only, so wrappers with different names but the same Id are equal; null
        /// gives false.
        /// </summary>
        public bool Equals(ICustodian other)
        {
            if (other == null)
            {
                return false;
            }

            return Id == other.Id;
        }
    }
}
