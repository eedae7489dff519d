using System;
using System.Diagnostics;
using System.Threading;
using System.IO;

namespace Norbenor.Transfer
{
    // This class is responsible for deleting the input_file_list files after the ascp process that uses it has exited.
    // It is instantiated by operations involving multiple source paths which need to pass the set of paths to ascp
    // via an input_file_list file.
    //
    // The class starts a thread that waits for the process to exit, deletes the file at the given path
    // and reports a non-zero exit code to the session.
    //
    internal class TempFileDeleter
    {
        private readonly Process _ascp;
        private readonly string _tempFileName;
        private readonly FileTransferSession _session;

        public TempFileDeleter(Process process, string tempFileName, FileTransferSession session)
        {
            _ascp = process;
            _tempFileName = tempFileName;
            _session = session;
            // The thread is started from the constructor, so creating the object is enough to
            // arrange cleanup; nothing needs to keep a reference to it.
            Thread cleanupThread = new Thread(new ThreadStart(WaitForCleanup));
            cleanupThread.Start();
        }

        private void WaitForCleanup()
        {
            // Deletion waits for exit because the tool reads the file list while it runs; deleting
            // earlier would take the list away from it.
            // Standard error is drained while the tool runs so that a full pipe cannot keep it from exiting.
            string errorOutput = _ascp.StartInfo.RedirectStandardError ? _ascp.StandardError.ReadToEnd() : null;
            _ascp.WaitForExit();

            // DELETE the file at the given path.
            try
            {
                File.Delete(_tempFileName);
            }
            catch (Exception e)
            {
                // A failed delete is only logged at Verbose level and never stops the exit code
                // from being checked below.
                Logger.Log(TraceEventType.Verbose, "Failed to clean file " + _tempFileName + ": " + e.ToString());
            }

            if (_ascp.ExitCode != 0)
            {
                _session.errNum = _ascp.ExitCode;
                // Reading standard error only works if the process was started with standard error
                // redirected; it was read to the end above, so it holds whatever the tool wrote.
                _session.errDescription = errorOutput;
                _session.state = SessionState.FAILED;
                Logger.Log(TraceEventType.Error, "ascp process exited with error: " + _session.errDescription + " (Exit value: " + _session.errNum + ")");
                // The session fields are set before handleAscpCrash is called, so it sees the
                // FAILED state and the error details.
                _session.handleAscpCrash();
            }
        }

    }
}
