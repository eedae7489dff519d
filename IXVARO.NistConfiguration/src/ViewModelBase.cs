/*
 * Base view model whose nested CommandExecutor adapts delegates to ICommand. The three convenience
 * constructors wrap parameterless delegates into parameter-taking ones and chain to the last
 * constructor, so every call path ends in _canExecute and _action with the command parameter.
 */
using System;
using System.Windows.Input;
using IXVARO.EdaCommon.Util;
namespace IXVARO.NistConfiguration
{
    /// <summary>
    ///     Simple base class for ViewModels
    /// </summary>
    public class ViewModelBase : NotifyPropertyBase
    {
        public class CommandExecutor: ICommand
        {
            private readonly Action<object> _action;
            private readonly Func<object, bool> _canExecute;
            private bool _lastCanExecuteResult;
            public event EventHandler CanExecuteChanged;
            public CommandExecutor(Func<bool> canExecute, Action action) : this(canExecute, p => action())
            {
            }

            public CommandExecutor(Func<object, bool> canExecute, Action action) : this(canExecute, p => action())
            {
            }
            
            public CommandExecutor(Func<bool> canExecute, Action<object> action) : this(p => canExecute(), action)
            {
            }
            
            public CommandExecutor(Func<object, bool> canExecute, Action<object> action)
            {
                _action     = action;
                _canExecute = canExecute;
            }

            public bool LastCanExecuteResult => _lastCanExecuteResult;

            public bool CanExecute(object parameter = null)
            {
                // Execute also calls this, so LastCanExecuteResult reflects the latest check from
                // either path.
                _lastCanExecuteResult = _canExecute(parameter);
                return _lastCanExecuteResult;
            }

            public void Execute(object parameter = null)
            {
                if (CanExecute(parameter) && _action != null) _action(parameter);
            }

            public void ExecuteAlways(bool callCanExecuteAnyway = true, object parameter = null)
            {
                // Bypasses the guard: canExecute may run for its side effects, but its result is
                // ignored and not cached, and the action runs regardless.
                if (callCanExecuteAnyway) _canExecute(parameter);
                if (_action != null) _action(parameter);
            }

            public void RaiseCanExecuteChanged()
            {
                // Nothing here raises this automatically; callers must invoke it when the
                // predicate's inputs change.
                if (CanExecuteChanged != null) CanExecuteChanged(this, EventArgs.Empty);
            }
        }


    }
}
