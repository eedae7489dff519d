/*
 * Builds one outgoing management message as text: a fixed header line, a "Type:" line, then the
 * fields added so far as "key: value" lines, ending with a blank line. Call setType before
 * constructMessage, or it logs an error and returns null.
 */
using System;
using System.Diagnostics;

namespace Norbenor.Transfer
{
    class FaspMessage
    {

        //Every message must have these fields, we don't repeat...
        String msgtxt;
        String type;
        String jobId;
        String faspHeader = "FASPMGR 2\n";

        internal FaspMessage(string jobId)
        {
            this.jobId = jobId;
        }
        internal string getJobId()
        {
            return jobId;
        }
        internal void addField(string key, String value)
        {
            // msgtxt starts as null, and C# concatenation treats null as empty, so the first call
            // works. For example, addField("Rate", "100") appends "Rate: 100\n".
            msgtxt += key + ": " + value + "\n";
        }
        public string constructMessage()
        {
            if (type == null)
            {
                //Message type unknown
                Logger.Log(TraceEventType.Error, "Unknown message type: Cannot construct outgoing management message");
            }
            else
            {
                // The final "\n" after the last field line makes the blank line that ends the
                // message, the same "\n\n" that FaspManager looks for in incoming data.
                return faspHeader + "Type: " + type + "\n" + msgtxt + "\n";
            }
            return null;
        }
        internal void setType(string _type)
        {
            type = _type;
        }
    }
}
