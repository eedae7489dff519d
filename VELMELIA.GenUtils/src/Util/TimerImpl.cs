/*
 * Drives a callback from a System.Threading.Timer with times in seconds; each tick disarms the
 * timer, runs the callback, then re-arms it one-shot for the seconds the callback returns, so the
 * constructor's period stops applying.
 */
using System;
using System.Threading;

namespace VELMELIA.GenUtils.Util
{
    public class TimerImpl : ITimer
    {
        private readonly Func<int> Callback;
        private Timer timer;

        public TimerImpl(Func<int> callback, int dueTime, int period)
        {
            Callback = callback;
            // Created disabled, then armed, so the timer field is set before any tick can reach
            // SetCallbackTime.
            timer = new Timer(CallbackForTimer, null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(GetValidTimePeriod(dueTime), GetValidTimePeriod(period));
        }

        private void CallbackForTimer(object data)
        {
            SetCallbackTime(-1);
            var newPeriod = Callback();
            SetCallbackTime(newPeriod);
        }

        private int GetValidTimePeriod(int rawInput)
        {
            // 5 becomes 5000 ms; 0 (fire at once) and -1 (disable) pass unchanged.
            return rawInput > 0 ? rawInput * 1000 : rawInput;
        }

        public void EndTimer()
        {
            if (timer == null) return;
            timer.Change(-1, -1);
            timer.Dispose();
            timer = null;
        }

        public void SetCallbackTime(int dueTime)
        {
            // The local copy survives EndTimer nulling the field mid-call; a disposal in between
            // only raises the swallowed ObjectDisposedException.
            var current = timer;
            if (current == null) return;
            try
            {
                current.Change(GetValidTimePeriod(dueTime), -1);
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
