/*
 * Monitor contract: a run entry point, removal of one process owner, and ending of inactive
 * processes.
 */
using System.CodeDom;
using System.IO.Compression;

namespace OILink
{
    public interface IOILinkMonitor
    {
        void RemoveProcessImp(OutsideIn.Common.Interface.IProcessOwner owner);

        void run();

        void TerminateInactiveProcessesImpl();
    }
}
