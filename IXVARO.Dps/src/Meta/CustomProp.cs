/*
 * Plain data holder for one custom document property: a name/value pair plus ID and InventoryId
 * numbers.
 */
namespace IXVARO.Dps.Meta
{
    public class CustomProp
    {
        #region Properties
        public int ID { get; set; }

        public int InventoryId { get; set; }

        public string FieldName { get; set; }

        public string FieldValue { get; set; }
        #endregion

        #region Constructors

        public CustomProp()
        {

        }

        #endregion
    }
}
