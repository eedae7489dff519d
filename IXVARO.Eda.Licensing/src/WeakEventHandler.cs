using System;
using System.Reflection;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace IXVARO.Eda.Licensing
{
    /// <summary>
    /// Provides a weak reference wrapper around an event handler so that WPF or other .NET implementations
    /// can automatically remove event listeners from memory.
    /// </summary>
    /// <typeparam name="TEventArgs">The type of <see cref="T:System.EventArgs"/>.</typeparam>
    [DebuggerNonUserCode]
    public sealed class WeakEventHandler<TEventArgs> where TEventArgs : EventArgs
    {
        private readonly MethodInfo _method;
        /// <summary>
        /// Holds the target weakly so subscribing does not keep the listener alive.
        /// trackResurrection is true, so the target stays reachable through finalization.
        /// </summary>
        private readonly WeakReference _targetReference;

        /// <summary>
        /// Initializes a new instance of the <see cref="WeakEventHandler&lt;TEventArgs&gt;"/> class.
        /// </summary>
        /// <param name="callback">The callback to listen for.</param>
        public WeakEventHandler(EventHandler<TEventArgs> callback)
        {
            // Only instance callbacks ever run. A static method has a null Target, so Handler
            // finds nothing to call.
            _method = callback.Method;
            _targetReference = new WeakReference(callback.Target, true);
        }

        /// <summary>
        /// Implements the event handler callback function.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The arguments passed to the handler.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "It is expected that any derived implementation understands whether the argument is a null value.")]
        [DebuggerNonUserCode]
#pragma warning disable CA1801 // Review unused parameters
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "0", Justification = "This is an event handler")]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "1", Justification = "This is an event handler")]

        public void Handler(object sender, TEventArgs e)
#pragma warning restore CA1801 // Review unused parameters
        {
            // Once the listener is collected, raised events are ignored silently. The subscription
            // itself stays on the event source.
            object target = _targetReference.Target;
            if (target != null)
            {
                // The delegate is rebuilt on every raise. The method must fit Action<object,
                // TEventArgs>, because CreateDelegate throws otherwise.
                var callback = (Action<object, TEventArgs>)Delegate.CreateDelegate(typeof(Action<object, TEventArgs>), target, _method, true);
                if (callback != null)
                {
                    callback(sender, e);
                }
            }
        }
    }

}
