using System.Text;
using Norbenor;
using Norbenor.Transfer;
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using Newtonsoft.Json.Linq;

namespace Norbenor.Transfer
{
	/// <summary> This abstract class provides protected access to transfer attributes and exposes methods
	/// to get information about the transfer session.
	/// 
	/// Transfer attributes are not supposed to be directly read from outside of this package.
	/// However, whenever needed we MAY implement specific accessors. 
	/// The pay off is a strong decoupling of the SDK core structures and code and what developers can depend upon.
	/// 
	/// </summary>
	public abstract class Session
	{

		/// <summary> Sets the user defined ID.</summary>
		/// <param name="userStr">User defined ID for current session.
		/// Must be UTF-8.
		/// MUST NOT contain '<' and '>' UTF-16 characters.
		/// </param>
		public void  setUserStr(string userStr)
		{
			// This replaces the job id given to the constructor. The id prefixes every log line
			// and is passed to each FaspMessage.
			this.id = userStr;
		}

        /// <summary>Implemented this to handle the ascp crash from connection.
        /// </summary>

        public abstract void handleAscpCrash();

		protected internal string BlockInfo =  "";
		protected internal string Code =  "";
		protected internal string Cookie =  "";
		protected internal string errDescription =  "";
		protected internal string Direction =  "";
		protected internal string DiskInfo =  "";
		protected internal string Operation =  "";
		protected internal string Host =  "";
		protected internal string Password =  "";
		protected internal string Progress =  "";
		protected internal string Query =  "";
		protected internal string QueryResponse =  "";
		protected internal string ServiceLevel =  "";
		protected internal string SessionId =  "";
		protected internal string Size =  "";
		protected internal string StartByte =  "";
		protected internal string Token =  "";
		protected internal string User =  "";
		protected internal string version =  "";
		protected internal System.Guid xferId;
		protected internal int xferRetry;
		/// <summary>
		/// processIndex and nbProcesses default to 1, meaning a single-process transfer, until the
		/// setters change them.
		/// </summary>
		protected internal int processIndex =  1;
		protected internal int nbProcesses =  1;
		protected internal SessionState state;
		protected internal Policy Adaptive;
		protected internal ulong ElapsedUsec;
		protected internal bool Encryption;
		protected internal uint BWMeasurement;
		protected internal uint Delay;
		protected internal ulong FileBytes;
		protected internal ulong TransferBytes;
		protected internal uint priority;
		protected internal ulong bandwidthCapKbps;
		protected internal int errNum;
		protected internal ulong minimumRateKbps;
		protected internal int rttMs;
		protected internal ulong targetRateKbps;
		protected internal long totalElapsedMs;
		protected internal ulong totalLostBytes;
		protected internal uint udpPort;
		protected internal JobOrder _order;
		protected internal ArrayList _listenersList =  new ArrayList();
		protected internal bool IsUpload =  true;
		protected internal string manifestFilePath =  "";
		protected internal ulong preTransferFiles;
		protected internal ulong preTransferBytes;
		protected internal string serverNodeId =  "";
		protected internal string clientNodeId =  "";
		protected internal string serverClusterId =  "";
		protected internal string clientClusterId = "";

		// for the load balance
		internal bool IsRemote;
		// and for wrapper session
		internal bool IsOtherInitiated;


		protected internal uint tcpPort;
		protected internal int retryTimeout;
		protected internal ulong filesFailed;
		protected internal ulong filesComplete;
		protected internal ulong filesSkipped;
		protected bool firstTime =  true;

		// Internal buffer to store the message "Protocol"
		protected string msgBuffer;

		// a tcp socket used for sending message from the client to server
		private Socket writeSocket;

		// start time of the transfer (mili sec, as System.Environment.TickCount)
		private int _startTime;
		protected internal string id;
		protected bool debugEnabled;

		protected bool persistent;
		protected bool persistentSessionLocked;
		protected int transfersAttempted;
		protected int transfersFailed;
		protected int transfersPassed;
		protected int transfersSkipped;
		protected int sourcePathsScanAttempted;
		protected int sourcePathsScanFailed;
		protected int sourcePathsScanIrregular;
		protected int sourcePathsScanExcluded;

		protected JObject tags;

		protected int pmtu;

		/// <summary> Constructor for internal use.
		/// 
		/// </summary>
		/// <param name="order">
		/// </param>
		protected Session(JobOrder order, string jobId, bool debug)
		{
			// The job order may stay null when the Gateway constructor is used. Code reading it
			// checks for null first.
			_order = order;
			id = jobId;
			debugEnabled = debug;
			_startTime = System.Environment.TickCount;
		}

		/// <summary>  Constructor for Gateway.
		/// 
		/// </summary>
		/// <param name="debug">
		/// </param>
		protected Session(bool debug)
		{
			this._startTime = System.Environment.TickCount;
			this.debugEnabled = debug;
		}

		internal virtual void  start(int port)
		{
		}

        /// <summary>
        /// Change the transfer rate of a life transfer.
        /// </summary>
        /// <param name="targetRate"></param>
        /// <param name="minimumRate"></param>
        /// <param name="policy"></param>
		public virtual void  setRate(int targetRate, int minimumRate, Policy policy)
		{
			Logger.Log(TraceEventType.Information, id + " - Setting rate parameters. target=" + targetRate + " minimum=" + minimumRate + " policy=" +  policy);

            // Only FINISHED is rejected here. A FAILED session passes this check and is stopped
            // only by the socket check below.
            if (state == SessionState.FINISHED)
                throw new FaspManagerException("Rate Change Failed: Transfer already completed");
            
			// writeSocket stays null until setWriteSocket is called. Until then no management
			// message can be sent, so the rate request is refused.
			if (this.writeSocket != null)
			{
				FaspMessage rateMessage = new FaspMessage(id);
				rateMessage.setType("RATE");
				rateMessage.addField("Rate", targetRate.ToString());
				rateMessage.addField("MinRate", minimumRate.ToString());

                // The policy is sent as its management value, not its enum name.
                String mgmtValue = PolicyHelper.getMgmtValue(policy);
				rateMessage.addField("Adaptive", mgmtValue);

				sendMgmtMessage(rateMessage.constructMessage());
			}
			else
			{
				throw new FaspManagerException("\nTransfer has not started yet. It is too early to change the rate. ");
			}
		}

        /// <summary>
        /// Adds a transfer listener.  The events fire after the transfer has started and up until the transfer is
        /// complete.
        /// </summary>
        /// <param name="listener">Method which begins monitoring transfer progress events</param>
        public void addListener(TransferListener listener)
        {
            // ArrayList keeps duplicates, so a listener added twice is stored twice.
            this._listenersList.Add(listener);
        }

        /// <summary>
        /// Removes a transfer listener.
        /// </summary>
        /// <param name="listener">Method which begins monitoring transfer progress events</param>
		public void  removeListener(TransferListener listener)
		{
			// Remove drops only the first matching entry. A listener added twice stays registered
			// once.
			_listenersList.Remove(listener);
		}

		/// <summary>
		/// Close the socket used for communicating between this process and ascp.
		/// </summary>
		public void  close()
		{
            // The socket is closed before handleAscpCrash runs. writeSocket must already be set,
            // because it is dereferenced without a check.
            writeSocket.Close();
            handleAscpCrash();
		}

		/// <summary> For backward compatibility, calls <tt>terminate</tt>
		/// </summary>
		/// <throws>  FaspManagerException </throws>
		public virtual void  cancel()
		{
			Logger.Log(TraceEventType.Information, id + " - Cancelling the session");
			terminate();
		}

		/// <summary> For backward compatibility, calls <tt>terminate</tt>
		/// </summary>
		/// <throws>  FaspManagerException </throws>
		public virtual void  stop()
		{
            // A null job order counts as non-persistent, so stop throws. cancel has no such check
            // and goes straight to terminate.
            if (this._order == null || this._order.getXferParams().persist == false)
            {
                throw new FaspManagerException("Not a persistent session. Use cancelTransfer");
            }

			Logger.Log(TraceEventType.Information, id + " - Stopping the session");
			terminate();
        }

		/// <summary> Terminates the current transfer session. </summary>
		/// <throws>  FaspManagerException </throws>
		public virtual void  terminate()
		{
			Logger.Log(TraceEventType.Information, id + " - Terminating the session");
			// Terminating a finished or failed session only logs and returns. stopWhenIdle throws
			// in the same state.
			if (state == SessionState.FINISHED || state == SessionState.FAILED)
			{
				Logger.Log(TraceEventType.Warning, "Transfer already completed. Cannot terminate it anymore.");
				return ;
			}

			if (this.writeSocket != null)
			{
				FaspMessage termMessage = new FaspMessage(id);
				// A persistent session is ended with DONE rather than CANCEL. Use stopWhenIdle to
				// end one with the Linger operation instead.
				if (this._order != null && this._order.getXferParams().persist)
				{
					termMessage.setType("DONE");
				}
				else
				{
					termMessage.setType("CANCEL");
				}
				sendMgmtMessage(termMessage.constructMessage());
			}
			else
			{
				throw new FaspManagerException("The channel has not been connected. It is too early to terminate the job.");
			}

		}


        public virtual void stopWhenIdle()
        {
            Logger.Log(TraceEventType.Information, id + " - Stopping the session with 'linger' option");
            if (state == SessionState.FINISHED || state == SessionState.FAILED)
            {
                throw new FaspManagerException("Transfer already completed. Cannot stop it anymore.");
            }

            if (this.writeSocket != null)
            {
                FaspMessage termMessage = new FaspMessage(id);
                // DONE with Operation=Linger ends a persistent session once it is idle, instead of
                // at once.
                termMessage.setType("DONE");
                termMessage.addField("Operation", "Linger");
                sendMgmtMessage(termMessage.constructMessage());
            }
            else
            {
                throw new FaspManagerException("The channel has not been connected. It is too early to stop the job.");
            }
            // The lock is set even when sendMgmtMessage returned false, because the send result is
            // not checked.
            this.persistentSessionLocked = true;
        }

        /// <summary>
        /// Determines if the session has finished.
        /// </summary>
        /// <returns></returns>
		public bool isFinished()
		{
			// Both terminal states count as finished. terminate, stopWhenIdle and addSource use
			// the same pair to refuse further messages.
			return state == SessionState.FAILED || state == SessionState.FINISHED;
		}

		// Getters
		public string getId()
		{
			return id;
		}

		public Guid getXferId()
		{
			return xferId;
		}

		protected internal void setXferId(Guid xferId)
		{
			this.xferId = xferId;
		}

		public int getXferRetry()
		{
			return xferRetry;
		}

		protected internal void setXferRetry(int xferRetry)
		{
			this.xferRetry = xferRetry;
		}

		public int getProcessIndex()
		{
			return processIndex;
		}

		protected internal void setProcessIndex(int processIndex)
		{
			this.processIndex = processIndex;
		}

		public int getNbProcesses()
		{
			return nbProcesses;
		}

		protected internal void setNbProcesses(int nbProcesses)
		{
			this.nbProcesses = nbProcesses;
		}

		public long getTotalTransferredBytes()
		{
			// Convert.ToInt64 throws OverflowException if the unsigned count exceeds
			// long.MaxValue.
			return Convert.ToInt64(TransferBytes);
		}

		protected internal Socket getWriteSocket()
		{
			return writeSocket;
		}

		/// <summary> The ascp session Id if transfer has started.</summary>
		/// <returns>encoding of session id
		/// </returns>
		public string getSessionId()
		{
			return SessionId;
		}

		public string getCookie()
		{
			return Cookie;
		}

		protected internal void  setWriteSocket(Socket writeSocket)
		{
			this.writeSocket = writeSocket;
		}

		/// <summary>Implemented this to handle the read ffrom connection.
        /// </summary>
        /// <param name="message"></param>
		protected internal virtual void  processReadData(String message)
		{
		}

        /// <summary>
        /// Helper function used to transfer data over TCP loopback to the actual
        /// ascp transfer program.
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
		protected virtual bool sendMgmtMessage(string msg)
		{
			// set the UTF8Encoding
			byte[] bytes = new UTF8Encoding(false, true).GetBytes(msg);

			// The encoder is built with throwOnInvalid, so a message with unpaired surrogates
			// throws ArgumentException here, outside the try. Only socket failures are turned into
			// a false return.
			try
			{
                // Send errors are logged and reported only through the return value. The callers
                // shown here ignore it, so a failed RATE, CANCEL, DONE or START goes unnoticed by
                // the caller.
                writeSocket.Send(bytes);
			}
			catch (SocketException e)
			{
				Logger.Log(TraceEventType.Error, " - Failed sending the management message. " + e.Message);
				return false;
			}
			catch (ObjectDisposedException e)
			{
				Logger.Log(TraceEventType.Error, id + " - Failed sending the management message. " + e.Message);
				return false;
			}
			return true;
		}
		
		public ulong getBandwidthCapKbps()
		{
			return bandwidthCapKbps;
		}

		public string getErrDescription()
		{
			return errDescription;
		}

		public int getErrCode()
		{
			return errNum;
		}

		public string getHost()
		{
			return Host;
		}

		public ulong getMinumumRateKbps()
		{
			return minimumRateKbps;
		}

		public Policy getPolicy()
		{
			return Adaptive;
		}

		public int getRttMs()
		{
			// Convert.ToInt32 throws OverflowException if Delay exceeds int.MaxValue.
			return Convert.ToInt32(Delay);
		}

		public int getStartTime()
		{
			return _startTime;
		}

		public SessionState getState()
		{
			return state;
		}

		public ulong getTargetRateKbps()
		{
			return targetRateKbps;
		}

		public string getToken()
		{
			return Token;
		}

		public long getTotalElapsedMs()
		{
			// ElapsedUsec is in microseconds, so it is converted to milliseconds here.
			return Convert.ToInt64(ElapsedUsec / 1000);
		}

		public ulong getTotalLostBytes()
		{
			return totalLostBytes;
		}

		public ulong getTotalWrittenBytes()
		{
			return FileBytes;
		}

		public string getUser()
		{
			return User;
		}

		public uint getUdpPort()
		{
			return udpPort;
		}

		// needed for load balancing
		public bool isRemote()
		{
			return IsRemote;
		}

		// also needed for internal wrapper session
		public bool isUpload()
		{
			return IsUpload;
		}

        ///<summary>Setter for userCookie.
        ///
        ///</summary><param name="userCookie">Data which only the underlying transfer client knows.
        ///This MUST be a UTF-8 string.
        ///Specifically, incoming data is passed down verbatim from the client to the ascp process. 
        ///</param>
		public void setCookie(string userCookie)
		{
			Cookie = userCookie;
		}

		public void  addSource(string sourcePath, string destPath, long startByte, long endByte)
		{
			Logger.Log(TraceEventType.Information, id + " - adding source: " + sourcePath + " dest: " + destPath);
			// This checks the flag set through setPersistent, not the persist parameter of the job
			// order that stop and terminate read. The two can disagree.
			if (!persistent)
				throw new FaspManagerException("Cannot add source path to a non persistent session");
			if (state == SessionState.FINISHED || state == SessionState.FAILED)
				throw new FaspManagerException("Transfer already completed. Cannot add path.");
			if (this.writeSocket != null)
			{
				FaspMessage msg = new FaspMessage(id);
				msg.setType("START");
				msg.addField("Source", sourcePath);
				msg.addField("Destination", destPath);
				// FileBytes is sent only when a range is given, as "start:end" with a zero side
				// left empty. For example, 100 and 0 give "100:", 0 and 500 give ":500", and 100
				// and 500 give "100:500". When both are 0 the field is omitted and the whole file
				// is sent.
				if (startByte != 0 || endByte != 0)
				{
					string bytes = "";
					bytes += (startByte == 0 ? "" : startByte.ToString());
					bytes += (":");
					bytes += (endByte == 0 ? "" : endByte.ToString());
					// Both bounds are sent as decimal strings. Negative values are not filtered
					// out and pass through as written.
					msg.addField("FileBytes", bytes);
				}
				sendMgmtMessage(msg.constructMessage());
			}
			else
			{
				throw new FaspManagerException("The channel has not been connected. It is too early to add source path to the job.");
			}
		}

		public void setPersistent(bool persistent)
		{
			this.persistent = persistent;
		}

        public bool getPersistentSessionLocked()
        {
            return persistentSessionLocked;
        }

	}
}
