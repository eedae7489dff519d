// Stand-in for Aspose.Tasks' FileFormat: the project file formats ProjectFileInfo reports.
namespace Aspose.Tasks
{
    public enum FileFormat { MPP, MSPDI, MSPDI_2003, MSPDI_2007, MSPDI_2010, MSPT97 }
}
