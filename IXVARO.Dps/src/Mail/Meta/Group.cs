/*
 * Holds a distribution list's name, description, owner and type as strings and converts them into
 * a label-to-value dictionary. The instance GetFields override ignores its timestamp flag and
 * format and forwards to the static GetFields.
 */
using System.Collections.Generic;

namespace IXVARO.Dps.Mail.Meta
{
    public class Group : MetaContainerBase
    {
        #region [Properties]

        public string ListName { get; set; }

        /// <summary>
        /// PUBLIC or PRIVATE, enumerated by Contact.DistListType
        /// </summary>
        public string GroupType { get; set; }

        /// <summary>
        /// appears to default to the "Notes" field on the contact --- keep as string
        /// </summary>
        public string ListDescription { get; set; }

        public string ListOwner { get; set; }

        #endregion


        #region [MetaContainerBase Implementation]

        public override Dictionary<string, string> GetFields(bool includeTimeStamps, string dateTimeFormat = "F")
        {
            return GetFields(this);
        }

        #endregion
        

        #region [Methods]

        public static Dictionary<string, string> GetFields( Group group )
        {
            var fields = new Dictionary<string, string>();

            // ListName, ListDescription and ListOwner are published without the List prefix, as
            // Name, Description and Owner, and GroupType is published as Type.
            AddIfNotNullOrWhiteSpace(fields, "Name", group.ListName);
            AddIfNotNullOrWhiteSpace(fields, "Description", group.ListDescription);
            AddIfNotNullOrWhiteSpace(fields, "Owner", group.ListOwner);
            AddIfNotNullOrWhiteSpace(fields, "Type", group.GroupType);

            return fields;
        }

        #endregion


        #region [Constructors]

        /// <summary>
        /// Blanks all four strings so that GetFields never receives null from a new Group.
        /// </summary>
        public Group()
        {
            ListDescription =
            ListName =
            ListOwner =
            GroupType = "";
        }

        #endregion
    }
}
