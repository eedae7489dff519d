/*
 * Holds the string keys, the query text and the numeric status codes used with the native library.
 * The status codes are the values an LmAdminException carries, so a caller can compare
 * getStatusCode's result with the enum members to tell failures apart.
 */
namespace com.fenrotia.lmadmin
{

    public class LmAdminConstants
    {
        public const string FENROTIA_LMADMIN_COPYRIGHT_STR = "    Copyright (C) 2023 NORVEVO\n         All Rights Reserved.\n\n";

        public const string FENROTIA_ATTR_LMADMINCONFIG_TRACE_WRITER_FILE = "lmadminconfig_trace_writer_file";

        public const string FENROTIA_ATTR_LMADMINCONFIG_TRACE_LEVEL = "lmadminconfig_trace_level";

        public const string FENROTIA_ATTR_LMADMINCONFIG_TRACE_FUNCTION = "lmadmin_trace_function";

        public const string FENROTIA_ATTR_LMADMINCONFIG_TRACE_ERROR = "lmadmin_trace_error";

        public const string FENROTIA_ATTR_LMADMINCONTEXT_NETWORK_TIMEOUT = "lmadmincontext_network_timeout";

        public const string FENROTIA_QUERY_LMADMIN_LIBRARY_INFO = "<lmadminQuery query=\"libraryInfo\"/>";

        /// <summary>
        /// Builds the versioned library-info query by inserting v unchanged as the version
        /// attribute. For v = "1.0" the result is &lt;lmadminQuery query="libraryInfo"
        /// version="1.0"/&gt;.
        /// </summary>
        public static string FENROTIA_QUERY_LMADMIN_LIBRARY_INFO_VERSION(string v)
        {
            return "<lmadminQuery query=\"libraryInfo\" version=\"" + v + "\"/>";
        }

        /// <summary>
        /// This is a static field computed once when the type is initialized. It is not a
        /// compile-time constant like the keys above it.
        /// </summary>
        public static string FENROTIA_QUERY_LMADMIN_LIBRARY_INFO_LATEST = FENROTIA_QUERY_LMADMIN_LIBRARY_INFO_VERSION("1.0");

        public enum fenrotia_lmadmin_status_codes
        {
            FENROTIA_LMADMIN_SUCCESS = 0,
            /// <summary>
            /// The members after this one have no explicit value and count up by one from here. So
            /// HOST_UNKNOWN is 410002 and the last member, INVALID_ATTR_VALUE, is 410020.
            /// </summary>
            FENROTIA_LMADMIN_LIBRARY_ALREADY_INITIALIZED = 410001,
            FENROTIA_LMADMIN_HOST_UNKNOWN,
            FENROTIA_LMADMIN_NO_SERVER_RUNNING,
            FENROTIA_LMADMIN_NO_NETWORK,
            FENROTIA_LMADMIN_NO_SERVER_RESPONSE,
            FENROTIA_LMADMIN_INVALID_TCPIP_VERSION,
            FENROTIA_LMADMIN_CALLING_ERROR,
            FENROTIA_LMADMIN_INTERNAL_ERROR,
            FENROTIA_LMADMIN_BAD_SERVER_MESSAGE,
            FENROTIA_LMADMIN_LIBRARY_NOT_INITIALIZED,
            FENROTIA_LMADMIN_NOT_SUPPORTED,
            FENROTIA_LMADMIN_NORESOURCES,
            FENROTIA_LMADMIN_CLEANUP_ERR_NOKEYS,
            FENROTIA_LMADMIN_DEL_SUCC_WITH_EXCLUSION,
            FENROTIA_LMADMIN_CLIENT_NOT_AUTHORIZED,
            FENROTIA_LMADMIN_NOT_SUPPORTED_IN_NONET_MODE,
            FENROTIA_LMADMIN_RESOURCE_LOCK_FAILURE,
            FENROTIA_LMADMIN_INVALID_CONTEXT,
            FENROTIA_LMADMIN_INVALID_ATTR_KEY,
            FENROTIA_LMADMIN_INVALID_ATTR_VALUE,
        };
        
    }

}
