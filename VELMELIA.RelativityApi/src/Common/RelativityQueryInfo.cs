/*
 * Summary of a saved search: workspace name and document count.
 */
namespace VELMELIA.RelativityApi.Common
{
    public class RelativityQueryInfo
    {
        public string WorkSpaceName { get; set; }
        public int DocumentCount { get; set; }
    }
}
