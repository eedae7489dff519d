using System;

namespace VELMELIA.GenUtils.Util
{
    /// <summary>
    /// Hands out the file, directory, path, process, timer and background wrappers, so tests can
    /// inject replacements.
    /// </summary>
    public interface IUtilityFactory
    {
        IBackgroundMessageProcessor<T> CreateBackgroundMessageProcessor<T>(Action<T> messageHandler);

        IBackgroundMessageProcessor<T> CreateBackgroundMessageProcessor<T>(Action<T> messageHandler, int timeout);

        IBackgroundMessageProcessor<T> CreateBackgroundMessageProcessor<T>(Action<T> messageHandler, Action<string> errorMessage);

        IBackgroundMessageProcessor<T> CreateBackgroundMessageProcessor<T>(Action<T> messageHandler, int timeout, Action<string> errorMessage);

        IDirectory CreateDirectoryClass();

        IFile CreateFileClass();

        IPath CreatePathClass();

        IProcess CreateProcess();

        IRandomProvider CreateRandomProvider();

        ITimer CreateTimer(Func<int> callback, int dueTime);
    }
}
