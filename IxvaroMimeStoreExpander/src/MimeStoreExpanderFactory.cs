/*
 * Returns a new DbxExpander or MboxExpander for the matching enum value and null for any other
 * value, so callers must check the result. Each call creates a fresh instance with its own Items.
 */
using System;
using System.Runtime.InteropServices;

namespace IxvaroMimeStoreExpander
{
    [ComVisible(true), Guid("82FC50E7-D0AA-4e42-A4E5-580B5D5073D2"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class MimeStoreExpanderFactory
    {
        public IMimeStoreExpander GetMimeStoreExpander(IxvaroMimeStoreExpanderType type)
        {
            IMimeStoreExpander imse = null;
            switch (type)
            {
                case IxvaroMimeStoreExpanderType.DbxExpander:
                    imse = new DbxExpander();
                    break;
               
                case IxvaroMimeStoreExpanderType.MboxExpander:
                    imse = new MboxExpander();
                    break;
            }
            return imse;
        }
    }    
}
