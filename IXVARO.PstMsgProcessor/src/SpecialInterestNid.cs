/*
 * Gives fixed node IDs readable names, each tagged with a Description holding its upper-case NID_
 * name so that name can be read through reflection.
 */
using System.ComponentModel;

namespace IXVARO.PstMsgProcessor
{
    public enum SpecialInterestNid
    {
        [Description("NID_MESSAGE_STORE")]
        MessageStore = 0x21,

        [Description("NID_NAME_TO_ID_MAP")]
        NameToIdMap = 0x61,

        [Description("NID_NORMAL_FOLDER_TEMPLATE")]
        NormalFolderTemplate = 0xA1,

        [Description("NID_SEARCH_FOLDER_TEMPLATE")]
        SearchFolderTemplate = 0xC1,

        /// <summary>
        /// The values are not contiguous, so casting an arbitrary number to this enum can give a
        /// value with no name.
        /// </summary>
        [Description("NID_ROOT_FOLDER")]
        RootFolder = 0x122,

        [Description("NID_SEARCH_MANAGEMENT_QUEUE")]
        SearchManagementQueue = 0x1E1,

        [Description("NID_SEARCH_ACTIVITY_LIST")]
        SearchActivityList = 0x201,

        [Description("NID_RESERVED1")]
        Reserved1 = 0x241,

        [Description("NID_SEARCH_DOMAIN_OBJECT")]
        SearchDomainObject = 0x261,

        [Description("NID_SEARCH_GATHERER_QUEUE")]
        SearchGathererQueue = 0x281,

        [Description("NID_SEARCH_GATHERER_DESCRIPTOR")]
        SearchGathererDescriptor = 0x2A1,

        [Description("NID_RESERVED2")]
        Reserved2 = 0x2E1,

        [Description("NID_RESERVED3")]
        Reserved3 = 0x301,

        [Description("NID_SEARCH_GATHERER_FOLDER_QUEUE")]
        SearchGathererFolderQueue = 0x321,

        /// <summary>
        /// None is a sentinel set to int.MaxValue, far above every listed ID, so it never equals a
        /// named node ID.
        /// </summary>
        [Description("none")]
        None = int.MaxValue
    }
}
