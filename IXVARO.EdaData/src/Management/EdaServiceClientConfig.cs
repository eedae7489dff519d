/*
 * Settings for a service client that EdaServiceClient stores as XML. The parameterless
 * constructor, which XmlSerializer requires, starts with no disabled tasks and an empty connection
 * string.
 */
namespace IXVARO.EdaData.Management
{
    public sealed class EdaServiceClientConfig
    {
        public EdaServiceClientConfig()
        {
            DisabledServiceTasks = DisabledServiceTasks.None;
            NewManagementStoreConnectionString = "";
        }

        public int CpuCores { get; set; }
        public DisabledServiceTasks DisabledServiceTasks { get; set; }
        public string NewManagementStoreConnectionString { get; set; }
        public ulong RamGb { get; set; }
    }
}
