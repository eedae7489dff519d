/*
 * Holds one exportable item's identifiers, its file category and a flag for whether it has
 * children.
 */
namespace IXVARO.Eda.Processes.Export
{
    public sealed class ArchiveExportable
    {
        public int FamilyPid;
        public IXVARO.FileIdentification.FileCategory FileCat;
        public bool HasChildren;
        public int Id;
        public int InventoryPid;
        public int Pid;
    }
}
