/*
 * Sub-object type codes; each has its low 16 bits clear, and EmbeddedObject is 0.
 */
namespace OutsideIn
{
   public enum SubObjectTypeValue
   {
      LinkedObject = 0x00280000,
      EmbeddedObject = 0x00000000,
      CompressedFile = 0x00020000,
      Attachment = 0x00090000,
      ObjectLocatorID = 0x000b0000,
   };
}
