/*
 * Holds a Redemption mail message and its security type, with read-only flags and the message
 * class derived from them.
 */
using System;
using Redemption;

namespace IXVARO.Eda.Processes.EDLCompatibility
{
    public class Parameters
    {
        Redemption.RDOMail refMessage;

        /// <summary>
        /// Returns a reference to the field itself, so a caller can overwrite or clear the stored
        /// message through it.
        /// </summary>
        public ref Redemption.RDOMail GetMessageRef()
        {
            return ref refMessage;
        }

        public void SetMessageRef(ref Redemption.RDOMail value)
        {
            refMessage = value;
        }
        public Dps.MessageSecurityTypes MessageSecurityType { get; set; }

        /// <summary>
        /// Both flags are true for any security type other than None.
        /// </summary>
        public Boolean IsSecureEmail { get { return (MessageSecurityType != Dps.MessageSecurityTypes.None); } }
        public Boolean IsSignedOrEncrypted { get { return (MessageSecurityType != Dps.MessageSecurityTypes.None); } }

        /// <summary>
        /// Empty string when no message is set.
        /// </summary>
        public string MessageClass { get => refMessage != null ? ((IRDOMail)refMessage).MessageClass : ""; }
        public bool IsRecurringParent { get; set; }
    }
}
