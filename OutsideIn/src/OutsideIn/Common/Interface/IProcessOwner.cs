/*
 * Owner of a native process: it can end the process, lock or release a local mutex, and report the
 * process id.
 */
namespace OutsideIn.Common.Interface
{
    public interface IProcessOwner
    {
        void endProcess();

        void ReleaseLocalMutex();

        void LockLocalMutex();

        int NativeProcessId { get; }
    }
}
