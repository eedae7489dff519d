// Stand-in for Chilkat.Task (Chilkat's .NET Framework library, not served by any registry): one
// asynchronous method call, started by Run on a background thread. While it runs it keeps a
// progress log of name/value pairs (when KeepProgressLog is set) that the caller reads and removes
// from the front; Finished, GetResultBool and Cancel as Chilkat's.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Chilkat
{
    public class Task
    {
        private readonly Func<Task, bool> work;
        private readonly object sync = new object();
        private readonly List<KeyValuePair<string, string>> progressLog = new List<KeyValuePair<string, string>>();
        private Thread thread;
        private volatile bool finished;
        private volatile bool canceled;
        private bool result;

        internal Task(Func<Task, bool> work)
        {
            this.work = work;
            LastMethodSuccess = true;
        }

        /// <summary>True once the task is created; after it finishes, whether its call succeeded.</summary>
        public bool LastMethodSuccess { get; private set; }

        public string LastErrorText { get; internal set; } = string.Empty;

        public bool KeepProgressLog { get; set; }

        public bool Finished => finished;

        internal bool Canceled => canceled;

        public int ProgressLogSize
        {
            get { lock (sync) { return progressLog.Count; } }
        }

        public string ProgressInfoName(int index)
        {
            lock (sync) { return index >= 0 && index < progressLog.Count ? progressLog[index].Key : null; }
        }

        public string ProgressInfoValue(int index)
        {
            lock (sync) { return index >= 0 && index < progressLog.Count ? progressLog[index].Value : null; }
        }

        public bool RemoveProgressInfo(int index)
        {
            lock (sync)
            {
                if (index < 0 || index >= progressLog.Count) return false;
                progressLog.RemoveAt(index);
                return true;
            }
        }

        public bool Run()
        {
            if (thread != null) return false;
            thread = new Thread(() =>
            {
                bool ok;
                try
                {
                    ok = work(this);
                }
                catch (Exception ex)
                {
                    LastErrorText = ex.Message;
                    ok = false;
                }
                result = ok;
                LastMethodSuccess = ok;
                finished = true;
            }) { IsBackground = true };
            thread.Start();
            return true;
        }

        public bool Cancel()
        {
            canceled = true;
            return true;
        }

        public bool GetResultBool() => result;

        internal void AddProgressInfo(string name, string value)
        {
            if (!KeepProgressLog) return;
            lock (sync) { progressLog.Add(new KeyValuePair<string, string>(name, value)); }
        }
    }
}
