using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

using OutsideIn.Common.Interface;
using OILink.API;

namespace OILink
{
#region ProcessMonitorInfo class
    /// <summary>
    /// It is a struct that denotes the following for the current process:
    /// </summary>
    ///  - startTime (time at which the process starts)
    ///  - endTime (timeout period for the process)
    ///  - hasTimeout (flag indicating if the process has timeout property)
    internal class ProcessMonitorInfo
    {
        readonly internal IProcessOwner owner;

        internal long startTime; 
        internal long endTime; 
        internal bool hasTimeout;
        internal readonly IOILinkConfiguration Configuration;

        public ProcessMonitorInfo(IProcessOwner owner, long timeout, 
                                  IOILinkConfiguration configuration)
        {
            this.owner = owner;
            // Environment.TickCount is in milliseconds and wraps about every 24.9 days, so endTime
            // can be compared wrongly when it is taken near the wrap.
            this.startTime = Environment.TickCount;

            this.endTime = startTime + timeout; 
            // Always set to true here, even when timeout is 0.
            this.hasTimeout = true;            
            this.Configuration = configuration;
		}   
    }
#endregion

#region ThreadMonitorInfo class
    /// <summary>
    /// Information about processes.
    /// 1. This is a struct that denotes the following for the current thread:
    /// 2. startTime - time at which the process begins.
    /// 3. endTime - timeout peroid for the process.
    /// 4. hasTimeout - flag indicating if the process has the timeout property.
    /// 5. hasPulseTimeout - flag indicating if the process can pulse out during the timeout period
    /// 6. LastPulseReceived - the last time that the process timed out.
    /// 7. TimeElapsedBeforeTimeout - the time that has elapsed during the current process.
    /// 8. _PulseTimeOutDuration - the amount time elapsed during the timeout pulse.
    /// 
    /// Properties starting with underscore _** are togglers available to 
    /// programmers.
    /// </summary>
    internal class ThreadMonitorInfo {      
         
        //Information that the programmer has access to.
        internal long startTime { get; private set; }
        internal long endTime { get; private set; }
		internal long endTimeStat { get; private set; }
		internal long endTimeQueueStat { get; private set; }

		internal bool hasTimeout { get; private set; }
		internal bool hasPulseTimeout { get; private set; }
		internal bool hasQueueTimeout { get; private set; }

		internal readonly long _PulseTimeOutDuration;
		internal readonly long _ProcessTimeout;

		internal bool interrupted;
		internal long LastPulseReceived;
		internal TMIStatus CurStatus;

		internal TimeSpan TimeElapsedBeforeTimeout = TimeSpan.Zero;

        /// <summary>
        /// Both timeouts are in TickCount milliseconds. A value of 0 turns that timeout off, and
        /// _PulseTimeOutDuration then stays 0.
        /// </summary>
        public ThreadMonitorInfo(long processTimeout, long pulseTimeOut) {
			if (pulseTimeOut == 0) {
				this.hasPulseTimeout = false;
			}
			else {
				this.hasPulseTimeout = true;
				this._PulseTimeOutDuration = pulseTimeOut;
			}
			_ProcessTimeout = processTimeout;

            //get current Tick COunt and set the subsequent process timeout
            //we have to do this only when a process has been initiated
			this.LastPulseReceived = this.startTime = Environment.TickCount;
			this.endTime = this.startTime + this._ProcessTimeout;
			// When pulses are off, this equals startTime; hasPulseTimeout tells whether it is
			// used.
			this.endTimeStat = this.startTime + this._PulseTimeOutDuration;

            //flag to indicate the process has been interrupted
            this.interrupted = false;

            //Finally check if the process has the timeout peroperty            
			this.hasTimeout =       _ProcessTimeout == 0 ? false : true;

		}

		/// <summary>
		/// Moves the time out from Queue Time out to Process Time out. 
		/// Also the stats time out is from pulse time out
		/// </summary>
		public void ResetStatTime() {
			// The first call after SetupQueueTimeout restarts every clock from now. It also turns
			// the process and pulse timeouts back on when their durations are nonzero.
			if (hasQueueTimeout) {// convert the queue time out to process time out once start callback comes
				hasQueueTimeout = false;

				this.LastPulseReceived = this.startTime = Environment.TickCount;
				this.endTime = this.startTime + this._ProcessTimeout;
				this.endTimeStat = this.startTime + this._PulseTimeOutDuration;

				//flag to indicate the process has been interrupted
				this.interrupted = false;

				//Finally check if the process has the timeout peroperty            
				this.hasTimeout = _ProcessTimeout == 0 ? false : true;
				this.hasPulseTimeout = _PulseTimeOutDuration == 0 ? false : true;
			}
			//Resets the Pulse time out
			else if (hasPulseTimeout) {
				// Later calls only push the pulse deadline forward; endTime is left as it is.
				this.LastPulseReceived = Environment.TickCount;
				this.endTimeStat = LastPulseReceived + this._PulseTimeOutDuration;
			}

		}

		/// <summary>
		/// Sets up queue time out. Only used in Multi tiered architecture.
		/// Sets up pulse to false after this.
		/// </summary>
		public void SetupQueueTimeout(long queueTimeout) {
			// Zero leaves the pulse and process flags unchanged.
			if (queueTimeout == 0) {
				this.hasQueueTimeout = false;
				return;
			}

			this.hasQueueTimeout = true;
			this.endTimeQueueStat = Environment.TickCount + queueTimeout;
			// Both are turned off until ResetStatTime moves out of the queue phase, so only the
			// queue deadline applies.
			this.hasPulseTimeout = false;//disable pulse time out
			this.hasTimeout = false; //disable process time out

		}
    }
#endregion
     
#region ThreadComparer

    /// <summary>
    /// Class ThreadComparer.
    /// Compares Threads to identify the current process and its properties.
    /// </summary>
    public class ThreadComparer : IEqualityComparer<Thread> {
        public int GetHashCode(Thread t1) {
            return t1.GetHashCode();
        }

        public bool Equals(Thread t1, Thread t2) {
            // Compares by reference, so two Thread objects are equal only when they are the same
            // instance.
            return t1 == t2;
        }
    }
#endregion

}
