/*
 * Creates the library's helper objects behind interfaces, so code that takes an IUtilityFactory
 * can be given another implementation of the file, directory, path, process, random, timer and
 * background-processing helpers. Each call returns a new instance, and the factory itself keeps no
 * state.
 */
using System;

namespace VELMELIA.GenUtils.Util
{
    public sealed class UtilityFactory : IUtilityFactory
    {
        /// <summary>
        /// The four overloads pass the handler through, with an optional timeout and an optional
        /// error-message callback; values for omitted arguments are chosen by the
        /// BackgroundMessageProcessor constructors.
        /// </summary>
        public IBackgroundMessageProcessor<T> CreateBackgroundMessageProcessor<T>(Action<T> messageHandler)
            => new BackgroundMessageProcessor<T>(messageHandler);

        public IBackgroundMessageProcessor<T> CreateBackgroundMessageProcessor<T>(Action<T> messageHandler, int timeout)
            => new BackgroundMessageProcessor<T>(messageHandler, timeout);

        public IBackgroundMessageProcessor<T> CreateBackgroundMessageProcessor<T>(Action<T> messageHandler, Action<string> errorMessage)
            => new BackgroundMessageProcessor<T>(messageHandler, errorMessage);

        public IBackgroundMessageProcessor<T> CreateBackgroundMessageProcessor<T>(Action<T> messageHandler, int timeout, Action<string> errorMessage)
            => new BackgroundMessageProcessor<T>(messageHandler, timeout, errorMessage);

        public IDirectory CreateDirectoryClass() => new DirectoryImpl();

        public IFile CreateFileClass() => new FileImpl();

        public IPath CreatePathClass() => new PathImpl();

        public IProcess CreateProcess() => new ProcessImpl();

        public IRandomProvider CreateRandomProvider() => new RandomProvider();

        /// <summary>
        /// Every timer created here gets -1 as its third constructor argument, which callers cannot
        /// change.
        /// </summary>
        public ITimer CreateTimer(Func<int> callback, int dueTime) => new TimerImpl(callback, dueTime, -1);
    }
}
