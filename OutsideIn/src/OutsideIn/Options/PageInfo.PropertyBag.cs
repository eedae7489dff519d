/*
 * A property bag of page settings in which every field is nullable, so null stands for a value
 * that was not set.
 */
using Newtonsoft.Json;

namespace OutsideIn.Options
{
    public class PageInfo
    {
        /// <summary>
        /// The bool? fields are tri-state: true, false or null.
        /// </summary>
        public bool?     overrideAutographic { get; set; }
        public bool?     pageVisibility      { get; set;}
        public bool?     portrait            { get; set; }
        public bool?     tabular             { get; set; }
        public int?      height              { get; set; }
        public int?      width               { get; set; }
        public int?      columns             { get; set; }
        public int?      columnStep          { get; set; }
        public int?      rows                { get; set; }
        public int?      rowStep             { get; set; }
    }
}
