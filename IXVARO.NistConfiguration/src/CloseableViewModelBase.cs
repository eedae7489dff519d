/*
 * Gives derived view models a CloseCommand that can always execute and, when run, raises
 * RequestClose with the view model as sender.
 */
using System;

namespace IXVARO.NistConfiguration
{
    /// <summary>
    ///     Simple ViewModel base which attaches a CloseCommand.
    /// </summary>
    public abstract class CloseableViewModelBase : ViewModelBase
    {
        private CommandExecutor _closeCommand;

        protected CloseableViewModelBase()
        {
        }

        public event EventHandler RequestClose;

        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                // Created lazily on first read and reused after that.
                return _closeCommand ?? (_closeCommand = new CommandExecutor(
                                                             () => true,
                                                             OnRequestClose));
            }
        }

        private void OnRequestClose()
        {
            // Copying the delegate first keeps the null check and the call on the same handler
            // list.
            var handler = RequestClose;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
