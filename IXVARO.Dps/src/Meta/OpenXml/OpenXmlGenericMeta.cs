namespace IXVARO.Dps.Meta.OpenXml
{
    /// <summary>
    /// This class identifies all metadata propeties of Open XML based formats (.docx,.xlsx,.pptx,.dotx)
    /// </summary>
    public class OpenXmlGenericMeta : OpenXmlMetaBase
    {
        // If you want to do something in this class outside of what you can more easily do in the Format-Specific parent class -
    }
}
