/*
 * Wraps System.Diagnostics.Process behind IProcess by collecting settings into one
 * ProcessStartInfo that is applied at Start. Callers configure the file, arguments, verb, window
 * mode and redirection first, then call Start. After that they can read the redirected streams and
 * wait for the exit code.
 */
using System;
using System.Diagnostics;

namespace VELMELIA.GenUtils.Util
{
    public class ProcessImpl : IProcess, IDisposable
    {
        private readonly System.Diagnostics.Process process;

        private readonly ProcessStartInfo startInfo;

        public ProcessImpl()
        {
            this.process = new System.Diagnostics.Process();
            this.startInfo = new ProcessStartInfo();
        }

        public void Dispose()
        {
            this.process.Dispose();
        }

        public string GetStandardError()
        {
            // Blocks until the child closes its standard error, and requires redirection to have
            // been set before Start.
            return this.process.StandardError.ReadToEnd();
        }

        public string GetStandardOutput()
        {
            return this.process.StandardOutput.ReadToEnd();
        }

        public void RedirectStandardOutputs()
        {
            // Redirection requires UseShellExecute to be false, so pair this with
            // UseSettingsForWindowlessProcess and not the windowed settings, otherwise
            // Process.Start throws.
            this.startInfo.RedirectStandardError = true;
            this.startInfo.RedirectStandardOutput = true;
        }

        public void SetFileAndArgs(string executableFileName, string arguments)
        {
            this.startInfo.FileName = executableFileName;
            this.startInfo.Arguments = arguments;
        }

        /// <summary>
        /// See ProcessStartInfo.Verb for more info
        /// </summary>
        public void SetVerb(string verb)
        {
            this.startInfo.Verb = verb;
        }

        public bool Start()
        {
            // Settings are attached only here, so setter calls made after Start have no effect on
            // the running process.
            this.process.StartInfo = this.startInfo;
            var started = this.process.Start();
            return started;
        }

        /// <summary>
        /// Ensures that the process has a window and is "alone".
        /// </summary>
        public void UseSettingsForWindowedProcess()
        {
            this.startInfo.UseShellExecute = true;
            this.startInfo.WindowStyle = ProcessWindowStyle.Normal;
        }

        /// <summary>
        /// Use for an unattended background process with no UI/window
        /// </summary>
        public void UseSettingsForWindowlessProcess()
        {
            this.startInfo.UseShellExecute = false;
            this.startInfo.CreateNoWindow = true;
        }

        public int WaitForProcessExit()
        {
            this.process.WaitForExit();
            // ExitCode is readable only after the process has exited, which the wait above
            // ensures.
            var exitCode = this.process.ExitCode;
            return exitCode;
        }
    }
}
