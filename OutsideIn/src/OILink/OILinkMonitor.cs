using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using OutsideIn.Common.Interface;
using OutsideIn.Common;
using OILink.API;

namespace OILink
{
    //
    // This class monitors exports by tracking total processing time and process life time
    // for enforcing timeouts.
    // The class is able to monitor two things - individual exports and process life times.
    //
    // For processing timeout, the implementation works by storing information about each
    // export thread. A monitor thread loops and when a time slice
    // expires it cycles thru the current calls saved and decides which ones have expired.
    // When that happens the monitor thead interrupts the thread running the export.
    //
    // For process life, the monitor thread polls the currently queued processes to
    // see if they have exceded their life thus purging them.
    //
    public class OILinkMonitor : IOILinkMonitor
    {

        [Flags]
        private enum DEBUGINFO { None = 0x0, General = 0x1, ProcessHi = 0x2, ProcessLo = 0x4, InProcess=0x8, All = 0xff };

        
        private enum EventType { AddToPool = 0, RemoveFromPool = 1 };
        public const int DEFAULT_IDLE_PROCESSTIMEOUT = 10 * 1000; // 10 secs
        public const int DEFAULT_IDLE_MINPROCESSCOUNT = 0;
        private static DEBUGINFO m_printDebugMonitorLevel = DEBUGINFO.None;

        private static List<ProcessMonitorInfo> m_processList = new List<ProcessMonitorInfo>();
        private static OILinkMonitor monitor = null;
        private static Dictionary<string, Mutex> _MutexObjects = new Dictionary<string, Mutex>();

        private bool monitorDone = false;
        private Thread monitorThread = null;
        private Thread m_thread = null;

        private static uint m_ProcessTimeout = DEFAULT_IDLE_PROCESSTIMEOUT;
        //
        // This property will change the time an OI process will be left alive if not used.
        //
        public static uint WorkerProcessTimeout
        {
            get
            {
                return m_ProcessTimeout;
            }
            set
            {
                PrintDebugInfo(" -> changing timeout WorkerProcessTimeout to " + value.ToString(), DEBUGINFO.ProcessHi);
                m_ProcessTimeout = value; 
            }
        }
        private static void PrintDebugInfo(string strMessage, DEBUGINFO level)
        {
#if DEBUG
            if ((level & m_printDebugMonitorLevel) > 0)
            {
                Console.WriteLine("[OIOP-DEBUGINFO]  alex debug -- OILinkMonitor : " + strMessage);
                Console.WriteLine("[OIOP-DEBUGINFO]  alex debug -- StackTrace >>>>>>>>>>> : ");
                Console.WriteLine("[OIOP-DEBUGINFO]  alex debug -- <<<<<<<<<<StackTrace : ");
            }
#endif
        }
        // Keep track of each running export
        private Dictionary<Thread, ThreadMonitorInfo> m_threadMap = new Dictionary<Thread, ThreadMonitorInfo>(new ThreadComparer());
        private OILinkMonitor()
        {
            m_thread = new System.Threading.Thread(run);
            m_thread.Name = "OILink process monitor";
            m_thread.IsBackground = true;
            string strGetDebugLevel = System.Environment.GetEnvironmentVariable("OILPrintDebug");
            if (strGetDebugLevel != null)
            {
                Enum.TryParse(strGetDebugLevel, out m_printDebugMonitorLevel);
            }

        }

        // A public thread safe interface to create and use the singleton monitor object
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void use()
        {
            PrintDebugInfo("Use()", DEBUGINFO.General);
            if (monitor == null)
            {
                PrintDebugInfo("New OILM()", DEBUGINFO.General);
                monitor = new OILinkMonitor();
                monitor.m_thread.Start();
            }
        }


        // This function works to synchonize between the time the thread lock is asked to be released
        // in a different thread and times when OILinkMonitor is null
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool monitorRunning()
        {
            return monitor != null;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void interruptAllImp()
        {
            PrintDebugInfo("interruptAllImp()", DEBUGINFO.General);
            foreach (Thread t in m_threadMap.Keys)
            {
                ThreadMonitorInfo tmi = m_threadMap[t];
                //Interrupt the process
                t.Interrupt();
                tmi.interrupted = true;
            }
        }


        // Interrupts all currently running exports and marks them as interrupted.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void interruptAll()
        {
            PrintDebugInfo("interruptAll()", DEBUGINFO.General);
            if (monitor != null)
            {
                monitor.interruptAllImp();
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void interruptMonitorImp()
        {
            PrintDebugInfo("interruptMonitorImp()", DEBUGINFO.General);
            interruptAllImp();

            // Kill the rest of the procceses in the queue
            endProcesses();

            monitorDone = true;
            monitorThread.Interrupt();
            // Wait for the monitor thread to exit
            try
            {
                monitorThread.Join(2000);
            }
            catch (System.Threading.ThreadStateException e)
            {
                Console.WriteLine(e.StackTrace);
            }
            monitor = null;
        }

        // Causes the monitor thread to terminate
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void interruptMonitor()
        {
            PrintDebugInfo("interruptMonitor()", DEBUGINFO.General);
            if (monitor != null)
            {
                monitor.interruptMonitorImp();
            }
        }

        // This is the monitor thread. Most of the processing in this file happens in the
        // context of other threads as they are called processing requests from OutsideIn.
        // The monitor thread will interrupt actions that are over time.
        public void run()
        {
            monitorThread = System.Threading.Thread.CurrentThread;

            while (!monitorDone)
            {
                try
                {
                    Thread.Sleep(1000);
                    lock (this)
                    {
                        try
                        {
                            // Wait to deliver processes to monitor
                            Monitor.Wait(this, 500);
                        }
                        catch (System.Threading.ThreadInterruptedException e)
                        {
                            if (!monitorDone)
                                throw e;
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }


                        // See if any exports have gone over time
                        foreach (Thread t in m_threadMap.Keys)
                        {
                            ThreadMonitorInfo tmi = m_threadMap[t];
                            long ticksNow = Environment.TickCount;

                            if ((tmi.hasQueueTimeout) && ((ticksNow > tmi.endTimeQueueStat)))
                            {
                                tmi.CurStatus = TMIStatus.QueueTimedOut;
                                OutsideInGlobals.Logger?.LogVerbose("Queue Timeout occurred");
                                if (tmi.interrupted == true)
                                {
                                    PrintDebugInfo("RUN: Interrupting thread again - was interrupted but did not stop!" + t.ManagedThreadId.ToString(), DEBUGINFO.General);
                                    t.Interrupt();
                                }
                                else
                                {
                                    PrintDebugInfo("RUN: Interrupting thread - possibly in infinite loop" + t.ManagedThreadId.ToString(), DEBUGINFO.General);
                                    t.Interrupt();
                                    tmi.interrupted = true;
                                }
                            }

                            else if ((tmi.hasTimeout && (ticksNow > tmi.endTime) || ((tmi.hasPulseTimeout && (ticksNow > tmi.endTimeStat)))))
                            {
                                //
                                // This thread has timed out
                                //
                                tmi.TimeElapsedBeforeTimeout = new TimeSpan((ticksNow - tmi.startTime) * 10000);
                                if (ticksNow > tmi.endTime)
                                {
                                    tmi.CurStatus = TMIStatus.TimedOut;
                                    OutsideInGlobals.Logger?.LogVerbose("Maximum Timeout occurred");
                                }
                                else
                                {
                                    tmi.CurStatus = TMIStatus.PulseTimedOut;
                                    OutsideInGlobals.Logger?.LogVerbose("Pulse Timeout occurred - Export was running for "+tmi.TimeElapsedBeforeTimeout.ToString()+" msecs");
                                }
                                // Interrupt the thread communicating with the OI process
                                if (tmi.interrupted == true)
                                {
                                    OutsideInGlobals.Logger?.LogVerbose("Interrupting thread {@ThreadId} again - was interrupted but did not stop!", t.ManagedThreadId);
                                    t.Interrupt();
                                }
                                else
                                {
                                    OutsideInGlobals.Logger?.LogVerbose("Allocated time for export elapsed - OILink of thread id {@ThreadId} - interrupt sent", t.ManagedThreadId);                                    
                                    t.Interrupt();
                                    tmi.interrupted = true;
                                }
                            }
                        }

                        // Now see if any processes have expired
                        // Count backwards to allow for line removal
                        for (int i = m_processList.Count - 1; i >= 0; i--)
                        {
                            if (m_processList[i].hasTimeout && (Environment.TickCount > m_processList[i].endTime))
                            {
                                m_processList[i].owner.LockLocalMutex();
                                PrintDebugInfo("RUN : Ending process " + m_processList[i].owner?.ToString(), DEBUGINFO.ProcessHi);
                                OutsideInGlobals.Logger?.LogVerbose("Ending idle process ", m_processList[i].owner.NativeProcessId);
                                m_processList[i].owner.endProcess();
                                m_processList.RemoveAt(i);
                            }
                        }
                    }
                }
                catch (SystemException e)
                {
                    Console.Error.WriteLine(e.Message);
                    Console.Error.WriteLine(e.StackTrace);
                }

            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void endProcesses()
        {
            PrintDebugInfo("endProcesses()", DEBUGINFO.General);
            foreach (ProcessMonitorInfo pmi in m_processList)
            {
                pmi.owner.LockLocalMutex();
                pmi.owner.endProcess();
            }
            m_processList.Clear();
        }


        [MethodImpl(MethodImplOptions.Synchronized)]
        private IProcessOwner getProcessOwnerImp(IOILinkConfiguration config)
        {
            PrintDebugInfo("getProcessOwnerImp()", DEBUGINFO.ProcessLo);
            IProcessOwner retval = null;
            ProcessMonitorInfo targetPMI = null;

            int i = m_processList.TakeWhile(x => !x.Configuration.Equals(config)).Count();


            if (i < m_processList.Count)
            {
                targetPMI = m_processList[i];
                PrintDebugInfo("GetProcessOwner Found process" + targetPMI.owner?.ToString() + "   processes in Queue = " + i.ToString(), DEBUGINFO.ProcessHi);
                retval = targetPMI.owner;
                m_processList.RemoveAt(i);
                retval.LockLocalMutex();
            }
            return retval;
        }


        // Use this to recycle processes from the queue as needed
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static IProcessOwner getProcessOwner(IOILinkConfiguration config)
        {
            PrintDebugInfo("getProcessOwner()", DEBUGINFO.ProcessLo);
            if (monitor == null)
                return null;
            return monitor.getProcessOwnerImp(config);
        }



        [MethodImpl(MethodImplOptions.Synchronized)]
        private void addProcessOwnerImp(IProcessOwner owner, IOILinkConfiguration configuration)
        {
            PrintDebugInfo("addProcessOwner "+(owner==null ? null: owner.ToString()), DEBUGINFO.ProcessHi);

            // Unlock the mutex before adding it to the queue.  Otherwise the monitor end processing
            // will think it's currently in use which it really is not.
            owner.ReleaseLocalMutex();

            m_processList.Add(new ProcessMonitorInfo(owner, m_ProcessTimeout, configuration));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void addProcessOwner(IProcessOwner owner, IOILinkConfiguration configuration)
        {
            if (monitor == null)
                return;
            monitor.addProcessOwnerImp(owner, configuration);
        }


        [MethodImpl(MethodImplOptions.Synchronized)]
        private void PulseImpl(Thread t)
        {
            if (m_threadMap.ContainsKey(t))
            {
                m_threadMap[t].ResetStatTime();
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void Pulse(Thread currThread = null)
        {
            if (monitor == null)
                return;

            if (currThread == null)
            {
                monitor.PulseImpl(Thread.CurrentThread);
            }
            else
            {
                monitor.PulseImpl(currThread);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool GetStatusImpl(Thread t, ref TMIStatus status, ref TimeSpan totalElapsedTime)
        {
            if (m_threadMap.ContainsKey(t))
            {
                status = m_threadMap[t].CurStatus;
                totalElapsedTime = m_threadMap[t].TimeElapsedBeforeTimeout;
                return true;
            }
            return false;
        }


        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool GetStatus(ref TMIStatus status, ref TimeSpan totalElapsedTime)
        {
            if (monitor == null)
                return false;

            return monitor.GetStatusImpl(Thread.CurrentThread, ref status, ref totalElapsedTime);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void beforeProcessImp(long processTimeout, long pulseTimeOut)
        {
            PrintDebugInfo("beforeProcessImp for thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " with timeout of " + processTimeout.ToString(), DEBUGINFO.InProcess);
            Thread curThread = System.Threading.Thread.CurrentThread;
            if (m_threadMap.ContainsKey(curThread))
                throw new SystemException("Thread monitor saw a request start before other request was finished in the same thread");
            m_threadMap.Add(curThread, new ThreadMonitorInfo(processTimeout, pulseTimeOut));

        }

        // Add the export to the threadMap for timeout processing
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void beforeProcess(long processTimeout, long pulseTimeOut)
        {
            PrintDebugInfo("beforeProcess with timeout of " + processTimeout.ToString(), DEBUGINFO.InProcess);
            if (monitor == null)
                return;
            monitor.beforeProcessImp(processTimeout, pulseTimeOut);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool afterProcessImp()
        {
            Thread curThread = System.Threading.Thread.CurrentThread;
            PrintDebugInfo("afterProcessImp for thread " + curThread?.ToString(), DEBUGINFO.InProcess);
            ThreadMonitorInfo tmi = null;
            if (m_threadMap.ContainsKey(curThread))
            {
                tmi = m_threadMap[curThread];
            }
            if (tmi == null)
                throw new SystemException("Thread monitor saw a request finish but it had no information about the request");
            m_threadMap.Remove(curThread);
            return tmi.interrupted;
        }
        // Remove the export from the tracking list
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool afterProcess()
        {
            PrintDebugInfo("afterProcess for thread ", DEBUGINFO.InProcess);
            if (monitor == null)
                return true;
            return monitor.afterProcessImp();
        }




        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveProcessImp(IProcessOwner owner)
        {
            PrintDebugInfo("RemoveProcessImp  ", DEBUGINFO.ProcessHi);
            if (monitor == null)
                return;

        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void RemoveProcess(IProcessOwner owner)
        {
            PrintDebugInfo("RemoveProcess  ", DEBUGINFO.ProcessHi);
            if (monitor == null)
                return;
            monitor.RemoveProcessImp(owner);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void TerminateInactiveProcesses()
        {
            PrintDebugInfo("TerminateInactiveProcesses  ", DEBUGINFO.ProcessHi);
            if (monitor == null)
                return;
            monitor.TerminateInactiveProcessesImpl();
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void TerminateInactiveProcessesImpl()
        {
            PrintDebugInfo("TerminateInactiveProcessesImpl ",  DEBUGINFO.ProcessHi);
            foreach (ProcessMonitorInfo pmi in m_processList)
            {
                pmi.owner.LockLocalMutex();
                pmi.owner.endProcess();
            }
            m_processList.Clear();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void setQueueTimeout(Thread currThread, long queueTimeout)
        {
            PrintDebugInfo("TerminateInactiveProcesses  ", DEBUGINFO.ProcessHi);
            if (monitor == null)
                return;
            monitor.setQueueTimeoutImpl(currThread, queueTimeout);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void setQueueTimeoutImpl(Thread currThread, long queueTimeout)
        {
            ThreadMonitorInfo tmi = null;
            if (m_threadMap.ContainsKey(currThread))
            {
                tmi = m_threadMap[currThread];
            }
            if (tmi == null)
                throw new SystemException("Thread monitor cannot be found");
            tmi.SetupQueueTimeout(queueTimeout);
        }

    }
}
