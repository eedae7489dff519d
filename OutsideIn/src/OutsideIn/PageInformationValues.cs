/*
 * Flag bits that choose which page information to gather: visibility, slide notes, or both (3).
 */
using System;

namespace OutsideIn
{
   [Flags]
   public enum PageInformationValues
   {
      None = 0,
      Visibility = 1,
      SlideNotes = 2
   };
}
