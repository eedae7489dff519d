namespace VELMELIA.GenUtils.Util
{
    /// <summary>
    /// A process to set up, start and wait for; ProcessImpl wraps System.Diagnostics.Process.
    /// </summary>
    public interface IProcess
    {
        string GetStandardError();

        string GetStandardOutput();

        void RedirectStandardOutputs();

        void SetFileAndArgs(string executableFileName, string arguments);

        void SetVerb(string verb);

        bool Start();

        void UseSettingsForWindowedProcess();

        void UseSettingsForWindowlessProcess();

        int WaitForProcessExit();
    }
}
