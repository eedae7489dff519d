// Stand-in for the hardware licence key as the licensing code reads it (the key reader class is
// not in the repo, and no hardware key or its native driver exists here). No key is attached:
// every cell read fails, there is no serial number and no licence is in use.
namespace IXVARO.Eda.Licensing.Clients.SuperPro
{
    internal class SuperproKey
    {
        public string SerialNumber => string.Empty;

        public bool GetCellValue(Ixvaro5CellAddress address, out int value)
        {
            value = 0;
            return false;
        }

        public int GetLicensesInUse(EdaLicense license)
        {
            return 0;
        }
    }
}
