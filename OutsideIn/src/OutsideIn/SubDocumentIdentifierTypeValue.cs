/*
 * How a subdocument id is read when a subdocument exporter is created.
 */
namespace OutsideIn
{
   public enum SubDocumentIdentifierTypeValue 
   {
      XMLExportLocator = 0,
      AttachmentLocator = 1,
      EMailAttachmentIndex = 2
   };
}
