/*
 * Counts physical cores by summing NumberOfCores over every Win32_Processor WMI object; the sum is
 * cached in a static field so later calls skip the query.
 */
using System.Linq;
using System.Management;

namespace Production.Imaging.Common.Helpers
{
    public class SystemHelpers
    {
        private static int _numberOfCores;

        public static int GetNumberOfCores()
        {
            
            // Only a positive sum counts as cached, so a zero result repeats the query on the next
            // call.
            if (_numberOfCores>0)
                return _numberOfCores;

            using (ManagementObjectSearcher mos = new ManagementObjectSearcher("Select * from Win32_Processor"))

            {
                foreach (ManagementObject mo in mos.Get())

                {
                    _numberOfCores += int.Parse(mo["NumberOfCores"].ToString());

                }

            }
            return _numberOfCores;
        }
    }
}
