/*
 * Mail rule metadata: enabled state, conditions, actions and exceptions, all held as text and
 * reported only when not blank.
 */
using System.Collections.Generic;

namespace IXVARO.Dps.Mail.Meta
{
    public class Rule : MetaContainerBase
    {
        public string IsEnabled { get; set; }
        public string Conditions { get; set; }
        public string Actions { get; set; }
        public string Exceptions { get; set; }

        public override Dictionary<string, string> GetFields(bool includeTimeStamps, string dateTimeFormat = "F")
        {
            return GetFields(this);
        }

        /// <summary>
        /// Keys are added in a fixed order, so a caller that keeps this order lists them
        /// consistently.
        /// </summary>
        public static Dictionary<string, string> GetFields(Rule rule)
        {
            var fields = new Dictionary<string, string>();

            AddIfNotNullOrWhiteSpace(fields, "Enabled", rule.IsEnabled);
            AddIfNotNullOrWhiteSpace(fields, "Conditions", rule.Conditions);
            AddIfNotNullOrWhiteSpace(fields, "Actions", rule.Actions);
            AddIfNotNullOrWhiteSpace(fields, "Exceptions", rule.Exceptions);

            return fields;
        }

        /// <summary>
        /// Empty defaults mean a new Rule reports no fields.
        /// </summary>
        public Rule()
        {
            Actions = "";
            Conditions = "";
            IsEnabled = "";
            Exceptions = "";
        }
    }
}
