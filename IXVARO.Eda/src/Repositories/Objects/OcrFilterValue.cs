/*
 * Holds one filter option's ID, description and count, and joins the description and count into a
 * single display string.
 */
namespace IXVARO.Eda.Repositories.Objects
{
    public class OcrFilterValue
    {
        /// <summary>
        /// Leaves the description null; string.Format then renders it as empty text.
        /// </summary>
        public OcrFilterValue()
        {
        }

        public int FilterValueId { get; set; }
        public string FilterValueDescription { get; set; }
        public int FilterValueCount { get; set; }

        public string FilterValueDescriptionWithCount
        {
            get
            {
                // Two spaces, then the count in brackets: "Scanned" with 12 gives "Scanned  [12]".
                return string.Format("{0}  [{1}]", FilterValueDescription, FilterValueCount);
            }
        }

        public OcrFilterValue(int filterValueId, string filterValueDescription, int filterValueCount)
        {
            FilterValueId = filterValueId;
            FilterValueDescription = filterValueDescription;
            FilterValueCount = filterValueCount;
        }
    }
}
