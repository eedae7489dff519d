using System;

namespace com.fenrotia.licgen.parser
{
    /// <summary>
    /// Unified constants for the Sentinel Licensing Generator & Parser.
    /// Includes both generator and parser status codes.
    /// </summary>
    public class LicensingConstants
    {
        /// <summary>
        /// The class holds only the nested StatusCodes enum, so an instance carries no state;
        /// LicgenException stores the raw int status, which can be cast to StatusCodes to name it.
        /// </summary>
        public LicensingConstants()
        {
        }

        /// <summary>
        /// Status codes for both generator and parser operations
        /// </summary>
        public enum StatusCodes
        {
            /// <summary>
            /// Operation was successful
            /// </summary>
            FENROTIA_LICGEN_SUCCESS = 0,
            /// <summary>
            /// String exceeds the maximum length for validation
            /// </summary>
            FENROTIA_LICGEN_EXCEEDS_MAX_STRLEN = 310006,
            /// <summary>
            /// String has invalid characters
            /// </summary>
            FENROTIA_LICGEN_INVALID_CHARS = 310016,
            /// <summary>
            /// Short string, cannot be decrypted
            /// </summary>
            FENROTIA_LICGEN_SHORT_STRING = 310017,
            /// <summary>
            /// String termination encountered before finishing validation,
            /// can occur if string is not null terminated or decryption is corrupt
            /// </summary>
            FENROTIA_LICGEN_PREMATURE_TERM = 310018,
            /// <summary>
            /// Overflow in byte format, remapping to defaults
            /// </summary>
            FENROTIA_LICGEN_REMAP_DEFAULT = 310019,
            /// <summary>
            /// Failed to decrypt the stream using the given key
            /// </summary>
            FENROTIA_LICGEN_DECRYPT_FAIL = 310020,
            /// <summary>
            /// Invalid checksum calculated
            /// </summary>
            FENROTIA_LICGEN_INVALID_CHKSUM = 310022,
            /// <summary>
            /// Failure reading a fixed named string
            /// </summary>
            FENROTIA_LICGEN_FIXED_STR_ERROR = 310023,
            /// <summary>
            /// Failure in decrypting the secret license string
            /// </summary>
            FENROTIA_LICGEN_SECRET_DECRYPT_FAILURE = 310024,
            /// <summary>
            /// Some simple string manipulation failure
            /// </summary>
            FENROTIA_LICGEN_SIMPLE_ERROR = 310025,
            /// <summary>
            /// Malloc failure or a wrapper around malloc failed
            /// </summary>
            FENROTIA_LICGEN_MALLOC_FAILURE = 310026,
            /// <summary>
            /// General internal error
            /// </summary>
            FENROTIA_LICGEN_INTERNAL_ERROR = 310027,
            /// <summary>
            /// Invalid input attributes or a mismatch between a value
            /// and the corresponding attribute data type
            /// </summary>
            FENROTIA_LICGEN_INVALID_INPUT = 310030,
            /// <summary>
            /// Exceeded the maximum size of the license string
            /// </summary>
            FENROTIA_LICGEN_MAX_LIMIT_CROSSED = 310031,
            /// <summary>
            /// Failure because there are no resources available to proceed further
            /// </summary>
            FENROTIA_LICGEN_NO_RESOURCES = 310032,
            /// <summary>
            /// A fairly general error while operating on license handle to fetch
            /// or store information
            /// </summary>
            FENROTIA_LICGEN_BAD_HANDLE = 310033,
            /// <summary>
            /// Used to denote a general failure encountered in FenrotiaLicgen processing
            /// </summary>
            FENROTIA_LICGEN_FAIL = 310034,
            /// <summary>
            /// Failed to validate the vendor code passed in or the supposed
            /// to be vendor code
            /// </summary>
            FENROTIA_LICGEN_INVALID_VENDOR_CODE = 310035,
            /// <summary>
            /// Failed to encrypt data using the passed in vendor code
            /// </summary>
            FENROTIA_LICGEN_VENDOR_ENCRYPTION_FAIL = 310036,
            /// <summary>
            /// Exception reported by internal libraries
            /// </summary>
            FENROTIA_LICGEN_LICMETER_EXCEPTION = 310040,
            /// <summary>
            /// Locale initialization failed
            /// </summary>
            FENROTIA_LICGEN_VI18N_INITIALIZE_FAIL = 310059,
            /// <summary>
            /// LicMeter is not supported for acquiring locks
            /// </summary>
            FENROTIA_LICGEN_LICMETER_NOT_SUPPORTED = 310070,
            /// <summary>
            /// General failure acquiring lock from LicMeter
            /// </summary>
            FENROTIA_LICGEN_GETLOCK_FAIL = 310077,
            /// <summary>
            /// Timeout acquiring lock from LicMeter
            /// </summary>
            FENROTIA_LICGEN_GETLOCK_TIMEOUT = 310078,
            /// <summary>
            /// Failed to decrypt data using the passed in vendor code/key
            /// </summary>
            FENROTIA_LICGEN_VENDOR_DECRYPTION_FAIL = 310079
        }
    }
}
