/*
 * Holds an account's author, name, server, login name and protocol as strings and turns them into
 * a label-to-value dictionary. The instance GetFields override ignores both of its parameters and
 * forwards to the static GetFields, which passes each value to AddIfNotNullOrWhiteSpace to decide
 * whether its key is added.
 */
using System.Collections.Generic;

namespace IXVARO.Dps.Mail.Meta
{
    public class Account : MetaContainerBase
    {
        #region [Properties]

        public string Author { get; set; }
        public string Name { get; set; }
        public string Server { get; set; }
        public string LoginName { get; set; }
        public string Protocol { get; set; }

        #endregion


        #region [Constructors]

        /// <summary>
        /// Blanks every property so that GetFields never receives null from a new Account.
        /// </summary>
        public Account()
        {
            Author = "";
            LoginName = "";
            Name = "";
            Protocol = "";
            Server = "";
        }

        #endregion


        #region [MetaContainerBase Implementation]

        public override Dictionary<string, string> GetFields(bool includeTimeStamps, string dateTimeFormat = "F")
        {
            return GetFields(this);
        }

        #endregion
        

        #region [Methods]
        
        public static Dictionary<string, string> GetFields( Account account )
        {
            var fields = new Dictionary<string, string>();

            AddIfNotNullOrWhiteSpace(fields, "Author", account.Author);
            AddIfNotNullOrWhiteSpace(fields, "Name", account.Name);
            AddIfNotNullOrWhiteSpace(fields, "Server", account.Server);
            // LoginName is published under the key Login, so this key is not the property name.
            AddIfNotNullOrWhiteSpace(fields, "Login", account.LoginName);
            AddIfNotNullOrWhiteSpace(fields, "Protocol", account.Protocol);

            return fields;
        }

        #endregion
    }
}
