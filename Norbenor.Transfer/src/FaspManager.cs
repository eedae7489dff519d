using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

namespace Norbenor.Transfer
{
    /// <summary>
    /// Provides methods to start, control or stop fasp transfers and monitor progress through listeners
    /// </summary>
    public class FaspManager
    {

        //The CallBack Method
        private AsyncCallback FmWorkerCallBack;
        //Server socket which waits for connections from Ascp process
        private Socket m_socListener;

        /// <summary>
        /// Process-wide singleton created lazily by getInstance; access to it is not synchronized.
        /// </summary>
        static private FaspManager _fm = null;

        private Thread listenThread;

        private Exception listenError = null;

        private bool debugEnabled = false;

        private Hashtable _sessionHash;

        /// <summary>
        /// Holds partial first messages per socket until the blank-line terminator arrives.
        /// </summary>
        private Hashtable pendingFirstMessageReadsHash;
        /// <summary>
        /// Job id to session; this is the table the public control methods look up.
        /// </summary>
        private Hashtable sessionIdHash;

        /// <summary>
        /// Sessions started locally, keyed by the id that ascp echoes back as UserStr, until the
        /// matching connection arrives.
        /// </summary>
        private Hashtable userStrHash;

        /// <summary>
        /// Static, so manager-level listeners outlive a destroy and recreate of the singleton.
        /// </summary>
        static private ArrayList listenersList = ArrayList.Synchronized(new ArrayList());
        //TransferListeners are in this list

        bool _terminate = false;

        private bool autoRemoveCompletedTransferReferences = true;

        private int _port;//management port on which FM to listen incoming requests from ascp

        /// <summary>
        /// Gates the accept loop so that only one BeginAccept is outstanding at a time.
        /// </summary>
        static private ManualResetEvent ListenSync = new ManualResetEvent(false);

        private bool publishManagementPort = false;

        /*
         * 	socket listening for incoming requests from ascp
         */
        private void startListen()
        {
            try
            {

                // Binds to loopback only, so only local ascp processes can connect.
                m_socListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint ipLocal = new IPEndPoint(IPAddress.Loopback, Norbenor.Transfer.Environment.getManagementPort());

                m_socListener.Bind(ipLocal);
                // Reads back the actual port, which differs from the configured one when that is 0
                // and the system picks a free port.
                _port = ((IPEndPoint)m_socListener.LocalEndPoint).Port;

                lock (syncObject)
                {
                    // Listen and the pulse happen under the lock that start() holds while waiting,
                    // so start() cannot return before the socket accepts connections.
                    m_socListener.Listen(10);
                    //Write port to file if tere's a reason for other apps to find it

                    if (publishManagementPort == true)
                        writePortFile(_port);

                    // Wakes start(); the port is already known at this point.
                    Monitor.PulseAll(syncObject);

                    Logger.Log(TraceEventType.Information, "Listening on port: " + _port);
                }

                //Publish the management port over environment and make it accessible to session instances.
                Norbenor.Transfer.Environment.setManagementPort(_port);

                // Each pass issues one asynchronous accept and blocks until OnClientConnect or
                // stopListening sets the event.
                while (!isTerminate())
                {
                    // Reset the event (set it to non-signaled) and waits for the event to be signaled.

                    ListenSync.Reset();
                    m_socListener.BeginAccept(new AsyncCallback(this.OnClientConnect), null);
                    ListenSync.WaitOne();

                }
            }
            catch (Exception e)
            {
                // This thread has no caller to catch it, so the failure is recorded and start()
                // is woken to report it.
                Logger.Log(TraceEventType.Error, "Unable to start fasp manager: " + e.Message);
                lock (syncObject)
                {
                    listenError = e;
                    Monitor.PulseAll(syncObject);
                }
            }
            finally
            {
                try
                {
                    m_socListener.Shutdown(SocketShutdown.Both);
                }
                catch
                {
                    Logger.Log(TraceEventType.Error, "m_socListener.Shutdown: Management socket has been disposed of");
                }

                // Runs after termination, so the listener is closed even when endListen already
                // closed it.
                m_socListener.Close();
            }
        }

        private void writePortFile(int _port)
        {
            String file = Environment.getPortFilePath();

            try
            {
                Logger.Log(TraceEventType.Information, "Writing the port file at " + file);

                String dir = Path.GetDirectoryName(file);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // FileMode.Create overwrites a stale file left by an earlier process with the same
                // name.
                FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write);
                StreamWriter w = new StreamWriter(fs);
                w.Write(_port.ToString());
                w.Close();
                fs.Close();
            }
            catch (Exception e)
            {
                throw new FaspManagerException("Failed writing port file: " + e.Message, e);
            }

        }
        private void removePortFile()
        {
            // FileInfo.Delete does not throw when the file is absent.
            FileInfo t = new FileInfo(Environment.getPortFilePath());
            t.Delete();
        }
        private bool isTerminate() { return _terminate; }

        /// <summary>
        /// Runs on a thread pool thread for each accepted connection and re-arms the accept loop
        /// before starting to read.
        /// </summary>
        private void OnClientConnect(IAsyncResult asyn)
        {

            Socket workerSocket = null;

            try
            {
                workerSocket = m_socListener.EndAccept(asyn);
            }
            catch (ObjectDisposedException e)
            {
                Logger.Log(TraceEventType.Information, "OnClientConnect: Listener Socket has been closed - " + e);
                return;
            }
            catch (SocketException e)
            {
                // After a socket error there is no worker socket; the accept loop is re-armed.
                Logger.Log(TraceEventType.Error, "OnClientConnect: Listener socket exception. Code - " + e.ErrorCode);
                ListenSync.Set();
                return;
            }

            try
            {
                Logger.Log(TraceEventType.Verbose, "Accepted connection from ascp process.");

                // Signal the main thread to continue.
                ListenSync.Set();

                // Now spawn WaitForData that does a BeginReceive on the client socket
                // and handles further communication with the client

                WaitForData(workerSocket);
            }
            catch (ObjectDisposedException)
            {
                Logger.Log(TraceEventType.Error, "OnClientConnect: Management socket has been closed");
            }
            catch (SocketException e)
            {
                Logger.Log(TraceEventType.Error, "OnClientConnect: Management socket exception. Code - " + e.ErrorCode);
            }
        }

        //Wait for data from client by issuing a beginreceive with callback set to ondatareceived
        private void WaitForData(Socket soc)
        {
            // One delegate instance is shared by all connections.
            if (FmWorkerCallBack == null)
            {
                FmWorkerCallBack = new AsyncCallback(OnDataReceived);
            }
            // Each receive gets a fresh 32 KB buffer, so concurrent connections never share one.
            CSocketPacket theSocPkt = new CSocketPacket();
            theSocPkt.thisSocket = soc;

            soc.BeginReceive(theSocPkt.dataBuffer, 0,
                    theSocPkt.dataBuffer.Length, SocketFlags.None, FmWorkerCallBack, theSocPkt);
        }

        //This method is called on receiving data from client
        private void OnDataReceived(IAsyncResult asyn)
        {
            if (asyn == null)
            {
                Logger.Log(TraceEventType.Error, "Null was passed to OnDataReceived(IAsyncResult asyn)");
                return;
            }
            CSocketPacket theSockId = (CSocketPacket)asyn.AsyncState;
            int iRx = 0;
            FileTransferSession fts = null;

            try
            {
                iRx = theSockId.thisSocket.EndReceive(asyn);
                if (iRx != 0)
                {
                    char[] chars = new char[iRx];
                    // A new decoder per chunk, so a multibyte UTF-8 character split across two
                    // reads is not rejoined.
                    Decoder d = System.Text.Encoding.UTF8.GetDecoder();
                    d.GetChars(theSockId.dataBuffer, 0, iRx, chars, 0);
                    String dataString = new String(chars);


                    // A known socket feeds its data straight to its session; otherwise the first
                    // message is accumulated until it is complete.
                    if (_sessionHash.Contains(theSockId.thisSocket))
                    {
                        fts = (FileTransferSession)_sessionHash[theSockId.thisSocket];
                    }
                    else
                    {

                        if (pendingFirstMessageReadsHash.Contains(theSockId.thisSocket))
                        {
                            String pendingFirstMessageRead = (String)pendingFirstMessageReadsHash[theSockId.thisSocket];
                            dataString = pendingFirstMessageRead + dataString;
                            pendingFirstMessageReadsHash.Remove(theSockId.thisSocket);
                        }

                        // The first message is complete once it contains a blank line; until then
                        // the partial text is stored and nothing is processed.
                        if (isFirstMessageObtained(dataString))
                        {

                            String userStr = getUserStr(dataString);

                            // A matching UserStr ties the connection to a session started by
                            // startTransfer; the entry is removed so the id is matched only once.
                            if (userStrHash.Contains(userStr))
                            {
                                fts = (FileTransferSession)userStrHash[userStr];
                                userStrHash.Remove(userStr);
                            }
                            else
                            {
                                // No match means ascp was started elsewhere and connected through
                                // the published port file, so the manager creates a session with a
                                // fresh id.
                                fts = new FileTransferSession(debugEnabled);
                                fts.setFM(this);
                                fts.IsOtherInitiated = true;

                                String id = Guid.NewGuid().ToString();
                                fts.setUserStr(id);

                                sessionIdHash.Add(id, fts);
                            }
                            _sessionHash.Add(theSockId.thisSocket, fts);

                            fts.setWriteSocket(theSockId.thisSocket);
                            //Init complete for the newly arrived ascp request. Notify any listeners...
                            fts.addListener(_listener);
                        }
                        else
                        {
                            pendingFirstMessageReadsHash.Add(theSockId.thisSocket, dataString);
                        }
                    }


                    if (fts != null)
                    {
                        // The whole buffered text, including the first message, is passed on, so
                        // the session sees every byte.
                        fts.processReadData(dataString);
                    }

                    //Continuously wait for data
                    WaitForData(theSockId.thisSocket);
                }
                else
                {
                    // Cleanup runs only for sockets that completed a first message; a socket that
                    // sent only a partial one leaves its entry in the pending table.
                    if (_sessionHash.Contains(theSockId.thisSocket))
                    {
                        FileTransferSession closedSession = (FileTransferSession)_sessionHash[theSockId.thisSocket];
                        String closedSessionID = closedSession.id;

                        closedSession.close();
                        sessionIdHash.Remove(closedSessionID);
                        _sessionHash.Remove(theSockId.thisSocket);
                        Logger.Log(TraceEventType.Information, "SessionID: " + closedSessionID + " ascp exited: Cleaned up the session");
                    }
                    theSockId.thisSocket.Close();
                }

            }
            catch (Exception e)
            {
                String message = e.Message;
                Session s = (Session)_sessionHash[theSockId.thisSocket];

                // Something bad happened. We can't proceed with the transfer
                if (s != null)
                {
                    if (s.getId() != null)			//ID is "late-initialized"
                        message = s.getId() + " - " + message;
                    
                    message = message + " Session ID: " + s.getSessionId();

                    //Note: these two should be the inverse order of that used to initiate the session, in order to 
                    //correctly remove compound sessions. eg. subscribe, logged into browserDelegate, close browserDelegate, remove subscription
                    s.close();		//cleanly close down
                    s.handleAscpCrash();		//forcibly clean up, destructive for compound sessions of which this is a part

                }

                Logger.Log(TraceEventType.Error, "Error reading data over management connection: " + message);
            }
        }

        /// <summary>
        /// The management protocol ends each message with an empty line.
        /// </summary>
        private bool isFirstMessageObtained(String dataString)
        {
            if (dataString.Contains("\n\n"))
                return true;

            return false;
        }
        /// <summary>
        /// Returns the text after "UserStr: " on the last line that contains it, or "" when there
        /// is none.
        /// </summary>
        private String getUserStr(String dataString)
        {
            String retVal = "";
            String[] args = dataString.Split(new Char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (String s in args)
            {
                if (s.Contains("UserStr"))
                {
                    // If a line contains "UserStr" without the ": " separator, IndexOf returns -1
                    // and this takes from index 8.
                    retVal = s.Substring(s.IndexOf("UserStr: ") + 9);
                }
            }
            return retVal;
        }


        /// <summary>
        /// Not thread-safe: two first calls at once can both create and start a manager.
        /// </summary>
        public static FaspManager getInstance()
        {
            if (_fm == null)
            {
                FaspManager fm = new FaspManager();
                // Assigned before start() because start() launches the thread through _fm.
                _fm = fm;
                try
                {
                    fm.start();
                }
                catch (Exception e)
                {
                    // Cleared on failure so that a later call retries instead of returning a
                    // manager that is not running.
                    _fm = null;
                    throw new FaspManagerException("Failed to initialize Fasp Manager: " + e.Message);
                }
            }
            return _fm;
        }

        private FaspManager()
        {
            _sessionHash = Hashtable.Synchronized(new Hashtable());
            pendingFirstMessageReadsHash = Hashtable.Synchronized(new Hashtable());
            sessionIdHash = Hashtable.Synchronized(new Hashtable());
            userStrHash = Hashtable.Synchronized(new Hashtable());
        }

        /// <summary>
        /// Returns whether fasp manager is running or not.
        /// </summary>
        /// <returns>
        /// Running status as a <see cref="System.Boolean"/>
        /// </returns>
        public bool isRunning()
        {
            // The thread reference is set in start() and cleared in stopListening(), so it serves
            // as the running flag.
            return !(listenThread == null);
        }

        private static object syncObject = new object();
        private void start()
        {

            // Fails early because a session cannot launch any transfer without ascp.
            if (Environment.getFaspScpPath() == null || Environment.getFaspScpPath().Length == 0)
            {
                throw new FaspManagerException("ascp.exe not found");
            }

            if (isRunning())
            {
                return;
            }

            lock (syncObject)
            {
                _terminate = false;
                Logger.Log(TraceEventType.Information, "Starting Norbenor Fasp Manager. Version " + getReleaseVersion());
                listenThread = new Thread(new ThreadStart(_fm.startListen));

                listenThread.Start();

                // Blocks until startListen pulses after Listen, or after recording a failure.
                Monitor.Wait(syncObject);
                if (listenError != null)
                {
                    throw new FaspManagerException("Unable to start fasp manager: " + listenError.Message, listenError);
                }
            }
        }

        /// <summary>
        /// Returns a list of transfer ids that are currently being monitored (Active).
        /// </summary>
        /// <returns>
        /// List of transfer IDs as a <see cref="System.Collections.ICollection"/>
        /// </returns>
        public System.Collections.ICollection getSessionIDList()
        {
            // Returns the live key collection of a synchronized table, which changes as sessions
            // come and go.
            return this.sessionIdHash.Keys;
        }

        /// <summary>
        /// Get copy of transfer statistics.
        /// </summary>
        /// <param name="jobId">
        /// Transfer ID or JobId <see cref="System.String"/>
        /// </param>
        /// <returns>
        /// Transfer stats object snapshot as a <see cref="SessionStats"/>
        /// </returns>
        public SessionStats getSessionStats(String jobId)
        {
            if (sessionIdHash.Contains(jobId))
            {
                return ((FileTransferSession)sessionIdHash[jobId]).getSessionStats();
            }
            throw new FaspManagerException("No session found with the specified ID: " + jobId);
        }

        /// <summary>
        /// Add a transfer listener that will be invoked when client connection
        /// is initiated by the ASCP process.
        /// </summary>
        /// <param name="listener">
        /// Transfer Listener class <see cref="Norbenor.Transfer.TransferListener"/>
        /// </param>
        public void addListener(TransferListener listener)
        {
            Logger.Log(TraceEventType.Information, "Adding a manager level listener");
            listenersList.Add(listener);
        }

        /// <summary>
        /// Will remove a transfer listener from the manager level listener list.
        /// </summary>
        /// <param name="listener">
        /// Transfer listener class <see cref="Norbenor.Transfer.TransferListener"/>
        /// </param>
        public void removeListener(TransferListener listener)
        {
            Logger.Log(TraceEventType.Information, "Removing a manager level listener");
            listenersList.Remove(listener);
        }

        /// <summary>
        /// A transfer specific listener ties a client directly to only events related to a single transfer.
        /// Adding a transfer listener allows multiple clients to listen to a transfer.
        /// </summary>
        /// <param name="jobId">
        /// Transfer ID or JobId <see cref="System.String"/>
        /// </param>
        /// <param name="listener">
        /// Transfer Listener class that conforms to the FileTransferListener interface <see cref="Norbenor.Transfer.FileTransferListener"/>
        /// </param>
        public void addJobListener(String jobId, FileTransferListener listener)
        {
            FileTransferSession session;
            if (sessionIdHash.Contains(jobId))
            {
                session = (FileTransferSession)sessionIdHash[jobId];
            }
            else
            {
                throw new FaspManagerException("No session found with the specified ID: " + jobId);
            }
            Logger.Log(TraceEventType.Information, "SessionID: " + jobId + " Adding listener");
            session.addListener(listener);
        }

        /// <summary>
        /// A transfer specific listener ties a client directly to only events related to a single transfer.
        /// Removing a transfer listener stops transfer events from being reported to this listener.
        /// </summary>
        /// <param name="jobId">
        /// Transfer ID or JobId <see cref="System.String"/>
        /// </param>
        /// <param name="listener">
        /// Transfer Listener class that conforms to the FileTransferListener interface <see cref="Norbenor.Transfer.FileTransferListener"/>
        /// </param>
        public void removeJobListener(String jobId, FileTransferListener listener)
        {
            FileTransferSession session;
            if (sessionIdHash.Contains(jobId))
            {
                session = (FileTransferSession)sessionIdHash[jobId];
            }
            else
            {
                throw new FaspManagerException("No session found with the specified ID: " + jobId);
            }
            Logger.Log(TraceEventType.Information, "SessionID: " + jobId + " Adding listener");
            session.removeListener(listener);
        }

        /// <summary>
        /// Get copy of transfer statistics.
        /// </summary>
        /// <param name="cookie">
        /// TransferParameters.Cookie <see cref="Norbenor.Transfer.TransferParameters.Cookie"/>
        /// </param>
        /// <returns>
        /// Transfer stats object snapshot as a <see cref="SessionStats"/>
        /// </returns>
        public SessionStats getSessionStatsByCookie(string cookie)
        {
            // Only sessions with a live management connection are searched, not completed ones
            // kept in sessionIdHash.
            ICollection sessions = _sessionHash.Values;
            foreach (FileTransferSession session in sessions)
            {
                if (session.Cookie == cookie)
                    return session.getSessionStats();
            }
            throw new FaspManagerException("No session found with the specified cookie: " + cookie);
        }

        /// <summary>
        /// When a transfer completes a reference is kept to the job for inspection.
        /// From time to time, these references can be removed by a client.
        /// By default completed referneces to a transfer job are removed automatically.
        /// </summary>
        public bool AutoRemoveCompletedTransferReferences
        {
            get { return autoRemoveCompletedTransferReferences; }
            set { autoRemoveCompletedTransferReferences = value; }
        }

        /// <summary>
        /// Enable/disable reception of ascp session requests.
        /// </summary>
        /// <param name="On">Enable/disable <see cref="Boolean"/></param>
        public void listenForServerSessions(bool On)
        {
            if (On)
            {
                // Writes the current port immediately; publishManagementPort is set only
                // afterwards, so a write failure leaves it unchanged.
                writePortFile(_port);
            }
            else
            {
                // Removing the file stops other ascp processes from discovering the port, but
                // connections already open stay alive.
                removePortFile();
            }

            publishManagementPort = On;
        }
        public bool isListeningForServerSessions()
        {
            return publishManagementPort;
        }

        /// <summary>
        /// Enables/Disables advanced debugging, should NOT be used in production enviornment for performance reasons.
        /// </summary>
        /// <param name="enabled">
        /// Enable/Disable <see cref="System.Boolean"/>
        /// </param>
        public void enableFaspDebug(bool enabled)
        {
            debugEnabled = enabled;
        }

        /// <summary>
        /// Returns the shared trace source for the library.
        /// </summary>
        /// <returns>
        /// Trace Source <see cref="System.Diagnostics.TraceSource"/>
        /// </returns>
        public TraceSource getTraceSource()
        {
            return Logger.getTraceSource();
        }

        /// <summary>
        /// Returns the version of the External Fasp library.
        /// </summary>
        /// <returns>
        /// Version of the library <see cref="System.Version"/>
        /// </returns>
        public Version getReleaseVersion()
        {
            return typeof(FaspManager).Assembly.GetName().Version;
        }

        /// <summary>
        /// Shutdown the singleton fasp manager instance gracefully.
        /// </summary>
        public static void destroy()
        {
            // Calling this twice is harmless; the second call only logs.
            if (_fm == null || !_fm.isRunning())
            {
                Logger.Log(TraceEventType.Warning, "Destroy method called. But this Fasp Manager instance is already destroyed.");
                return;
            }

            Logger.Log(TraceEventType.Information, "Destroying the fasp manager instance.");
            // Sessions are cancelled before the listener is closed.
            _fm.cleanUpSessions();
            _fm.stopListening();
            _fm = null;
        }

        /// <summary>
        /// Transfers that have run to completion and have not been removed will leave objects that reference the transfer.
        /// These references can be removed by clients by calling this method.
        /// </summary>
        /// <param name="sessionId">
        /// Transfer ID or JobId of a completed transfer <see cref="System.String"/>
        /// </param>
        /// <returns>
        /// True if the referencewaas removed, False if no referene to the jobId was found.
        /// </returns>
        public bool removeTransferReference(string sessionId)
        {
            // Works on the singleton rather than this instance.
            if (_fm != null
                && _fm.sessionIdHash != null
                && _fm.sessionIdHash.ContainsKey(sessionId)
                )
            {
                _fm.sessionIdHash.Remove(sessionId);
                return true;
            }
            return false;
        }

        private FaspManagerListener _listener = new FaspManagerListener();

        /// <summary>
        /// Stop listening for session requests in the background.
        /// </summary>
        private void stopListening()
        {
            Logger.Log(TraceEventType.Verbose, "Stopping listening thread.");
            // Sets the flag before waking the loop so that the loop exits instead of issuing
            // another accept.
            _terminate = true;
            endListen();
            // Releases the WaitOne in startListen, so Join cannot block on an idle listener.
            ListenSync.Set();
            listenThread.Join();
            listenThread = null;
        }
        /// <summary>
        /// Cancel all currently active transfers
        /// </summary>
        private void cleanUpSessions()
        {
            Logger.Log(TraceEventType.Verbose, "Cleaning job and session hash tables.");
            ICollection sessions;
            lock (_sessionHash.SyncRoot)
            {
                sessions = new ArrayList(_sessionHash.Values);
            }
            // Remote sessions are skipped because only the remote application can finish them.
            foreach (Session session in sessions)
            {
                if (session != null && session.isFinished() == false && !session.isRemote())
                {
                    try
                    {
                        //Local transfers started will be finished by canceling. Remote transfers will need to be finished by the remote app.
                        session.cancel();
                    }
                    catch (FaspManagerException me)
                    {
                        Logger.Log(TraceEventType.Warning, "Error canceling session - " + me.Message);
                    }
                }

            }
            // Only socket entries are cleared; job ids stay in sessionIdHash until removed.
            _sessionHash.Clear();
        }
        /// <summary>
        /// Called when a session finishes; job ids are kept for inspection unless
        /// autoRemoveCompletedTransferReferences is set.
        /// </summary>
        internal void removeCompletedSession(Socket sock)
        {
            try
            {
                if (_fm != null && _fm.sessionIdHash != null)
                {
                    if (autoRemoveCompletedTransferReferences)
                    {
                        // The id lookup must happen before the socket entry is removed below,
                        // since it goes through that entry.
                        _fm.sessionIdHash.Remove(((FileTransferSession)_sessionHash[sock]).id);                                                
                    }
                    _fm._sessionHash.Remove(sock);
                }
            }
            catch (Exception e)
            {
                Logger.Log(TraceEventType.Warning, "Error removing completed session: " + e.Message);
            }
        }

        /// <summary>
        /// Stop listening for new session requests from ascp sessions.
        /// </summary>
        private void endListen()
        {
            Logger.Log(TraceEventType.Verbose, "Closing the server socket");
            if (m_socListener.Connected)
            {
                // A listening socket is normally not connected, so Close does the actual work.
                m_socListener.Disconnect(true);	//reuseSocket immediate close not linger...controlled end as an attempt to be graceful 
            }
            m_socListener.Close();

            // May not want to keep listening.
            if (publishManagementPort == true)
            {

                try
                {
                    removePortFile();
                }
                catch (Exception e)
                {
                    Logger.Log(TraceEventType.Error, "Unable to delete the port file." + e.Message);
                }
            }
        }


        /// <summary>
        /// Manager level listeners aggregate events from all active transfers.
        /// Listener objects cannot be shared between manager entities and transfer entities.
        /// </summary>
        private class FaspManagerListener : FileTransferListener, TransferListener
        {
            public void fileSessionEvent(TransferEvent _event, SessionStats sessionStats, FileStats fileStats)
            {
                ArrayList _listenersList = new ArrayList(listenersList);
                for (int i = 0; i < _listenersList.Count; i++)
                {
                    FileTransferListener f = (FileTransferListener)_listenersList[i];
                    f.fileSessionEvent(_event, sessionStats, fileStats);
                }


            }
        }

        /// <summary>
        /// Initiate a new asynchronous transfer
        /// See JobOrder <see cref="Norbenor.Transfer.JobOrder"/>
        /// </summary>
        /// <param name="order">
        /// Job Order - Transfer description <see cref="Norbenor.Transfer.JobOrder"/>
        /// </param>
        /// <param name="listener">
        /// Listener for transfer specific events <see cref="Norbenor.Transfer.FileTransferListener"/>
        /// </param>
        /// <returns>
        /// jobId of newly created transfer <see cref="System.String"/>
        /// </returns>
        public String startTransfer(JobOrder order, FileTransferListener listener = null)
        {
            return startTransfer(order, 1, listener)[0];
        }

        /// <summary>
        /// Initiate a new asynchronous transfer
        /// See JobOrder <see cref="Norbenor.Transfer.JobOrder"/>
        /// </summary>
        /// <param name="order">
        /// Job Order - Transfer description <see cref="Norbenor.Transfer.JobOrder"/>
        /// </param>
        /// <param name="listener">
        /// Listener for transfer specific events <see cref="Norbenor.Transfer.FileTransferListener"/>
        /// </param>
        /// <returns>
        /// jobId of newly created transfer <see cref="System.String"/>
        /// </returns>
        public String startTransfer(JobOrder order, Guid xferId, Int32 xferRetry = 0, FileTransferListener listener = null)
        {
            return startTransfer(order, xferId, xferRetry, 1, listener)[0];
        }

        /// <summary>
        /// Initiate a multiple asynchronous transfer, each with its own job id
        /// See JobOrder <see cref="Norbenor.Transfer.JobOrder"/>
        /// </summary>
        /// <param name="order">
        /// Job Order - Transfer description <see cref="Norbenor.Transfer.JobOrder"/>
        /// </param>
        /// <param name="listener">
        /// Listener for transfer specific events <see cref="Norbenor.Transfer.FileTransferListener"/>
        /// </param>
        /// <returns>
        /// list of jobIds of newly created transfers
        /// </returns>
        public List<string> startTransfer(JobOrder order, int nbProcesses, FileTransferListener listener = null)
        {
            return startTransfer(order, Guid.NewGuid(), 0, nbProcesses, listener);
        }

        /// <summary>
        /// Initiate a multiple asynchronous transfer, each with its own job id, as part of a session
        /// See JobOrder <see cref="Norbenor.Transfer.JobOrder"/>
        /// </summary>
        /// <param name="order">
        /// Job Order - Transfer description <see cref="Norbenor.Transfer.JobOrder"/>
        /// </param>
        /// <param name="xferId">
        /// Identifies the session.
        /// </param>
        /// <param name="xferRetry">
        /// Retry number for the session
        /// </param>
        /// <param name="nbProcesses">
        /// The number of processes to start (default 1). Note: Cannot do multiple process transfers with a persistent session
        /// </param>
        /// <param name="listener">
        /// Listener for transfer specific events <see cref="Norbenor.Transfer.FileTransferListener"/>
        /// </param>
        /// <returns>
        /// list of jobIds of newly created transfers
        /// </returns>
        public List<string> startTransfer(JobOrder order, Guid xferId, Int32 xferRetry = 0, int nbProcesses = 1, FileTransferListener listener = null)
        {
            // A persistent session takes added sources over time, which cannot be split across
            // several processes.
            if (nbProcesses > 1 && order.getXferParams().persist == true)
                throw new FaspManagerException("Cannot do multi process transfer with persistent session");

            List<string> ids = new List<string>();
            // Process indexes run from 1 to nbProcesses; all share one xferId, and each gets its
            // own job id.
            for (int i = 1; i <= nbProcesses; i++)
            {
                ids.Add(doStartSession(order, xferId, xferRetry, i, nbProcesses, listener));
            }
            return ids;
        }

        private String doStartSession(JobOrder order, Guid xferId, Int32 xferRetry, int processIndex, int nbProcesses, FileTransferListener listener)
        {
            String id = Guid.NewGuid().ToString();
            // The random job id doubles as the UserStr that ascp sends back, which is how the
            // connection is matched in OnDataReceived.
            FileTransferSession fts = new FileTransferSession(order, listener, id, debugEnabled);
            fts.setXferId(xferId);
            fts.setXferRetry(xferRetry);
            fts.setProcessIndex(processIndex);
            fts.setNbProcesses(nbProcesses);

            fts.setFM(this);

            if (order.getXferParams().persist == true)
            {
                //Session.stopWhenIdle(id) can be used to end the session when idle, ie. when all transferback is complete
                fts.setPersistent(true);	//will hang around for another server-client session
            }

            //Note, from the listener perspective sessions are created in the state of already having been "started"
            //Therefore we won't wait for a request to start up...(unlike server session preview subscriptions)
            sessionIdHash.Add(id, fts);
            // Both tables are filled before ascp is launched, so an early connection always finds
            // its session.
            userStrHash.Add(id, fts);
            // Passes the port read back after bind, not the configured one.
            fts.start(_port);

            return id;
        }

        /// <summary>
        /// Change the transfer rate of a started transfer
        /// </summary>
        /// <param name="jobId">
        /// Transfer ID or JobId <see cref="System.String"/>
        /// </param>
        /// <param name="targetRateKbps">
        /// Target Rate In Kbps <see cref="System.Int32"/>
        /// </param>
        /// <param name="minRateKbps">
        /// Minimum Rate In Kbps <see cref="System.Int32"/>
        /// </param>
        /// <param name="policy">
        /// Bandwidth allocation policy (Fair / High / Fixed) <see cref="Norbenor.Transfer.Policy"/>
        /// </param>
        public void setRate(String jobId, int targetRateKbps, int minRateKbps, Policy policy)
        {
            if (!sessionIdHash.Contains(jobId))
            {
                throw new FaspManagerException("Rate Change Failed: Specified job id not found");
            }
            FileTransferSession session = (FileTransferSession)sessionIdHash[jobId];
            session.setRate( targetRateKbps, minRateKbps, policy );
        }

        /// <summary>
        /// Cancel a started transfer
        /// </summary>
        /// <param name="jobId">
        /// Transfer ID or JobId <see cref="System.String"/>
        /// </param>
        public void cancelTransfer(String jobId)
        {
            if (!sessionIdHash.Contains(jobId))
            {
                throw new FaspManagerException("Cancel Failed: Specified job id not found");
            }
            FileTransferSession session = (FileTransferSession)sessionIdHash[jobId];
            session.cancel();
        }

        /// <summary>
        /// Stop a started transfer gracefully. Completed files are not impacted.
        /// </summary>
        /// <param name="jobId">
        /// Transfer ID or JobId <see cref="System.String"/>
        /// </param>
        public void stopTransfer(String jobId)
        {
            if (!sessionIdHash.Contains(jobId))
            {
                throw new FaspManagerException("Stop Failed: Specified job id not found");
            }
            FileTransferSession session = (FileTransferSession)sessionIdHash[jobId];
            session.stop();
        }

        /// <summary>
        /// Terminate an existing ascp session immediately, killing the process.
        /// This method should only be used as a last resort.
        /// </summary>
        /// <param name="jobId">
        /// Transfer ID or JobId <see cref="System.String"/>
        /// </param>
        public void terminateTransfer(String jobId)
        {
            if (!sessionIdHash.Contains(jobId))
            {
                throw new FaspManagerException("Stop Failed: Specified job id not found");
            }
            FileTransferSession session = (FileTransferSession)sessionIdHash[jobId];
            session.terminate();
        }

        /// <summary>
        /// Once this is called on a session, no additional sources can be added.
        /// This is useful for gracefully stopping persistent sessions.
        /// </summary>
        /// <param name="jobId">
        /// Transfer ID or JobId <see cref="System.String"/>
        /// </param>
        public void lockPersistentSession(String jobId)
        {
            if (!sessionIdHash.Contains(jobId))
            {
                throw new FaspManagerException("Stop Failed: Specified job id not found");
            }
            FileTransferSession session = (FileTransferSession)sessionIdHash[jobId];
            session.stopWhenIdle();
        }

        /// <summary>
        /// Add an additional source file with byte-level range to an ongoing transfer session.
        /// </summary>
        /// <param name="jobId">
        /// Transfer ID or JobId <see cref="System.String"/>
        /// </param>
        /// <param name="sourcePath">
        /// Source Path of the file to add <see cref="System.String"/>
        /// </param>
        /// <param name="destPath">
        /// Destination path <see cref="System.String"/>
        /// </param>
        /// <param name="startByte">
        /// Start byte offset on source file <see cref="System.Int64"/>
        /// </param>
        /// <param name="endByte">
        /// End byte offset on source file <see cref="System.Int64"/>
        /// </param>
        public void addSource(String jobId, String sourcePath, String destPath, long startByte, long endByte)
        {
            if (!sessionIdHash.Contains(jobId))
            {
                throw new FaspManagerException("AddSource Failed: Specified job id not found");
            }
            FileTransferSession session = (FileTransferSession)sessionIdHash[jobId];
            // A session locked by stopWhenIdle refuses new sources.
            bool isLocked = session.getPersistentSessionLocked();
            if (isLocked)
            {
                throw new FaspManagerException("Cannot add source path after invoking command stopWhenIdle");
            }
            session.addSource(sourcePath, destPath, startByte, endByte);
        }

        /// <summary>
        /// Add an additional source file to an ongoing transfer session.
        /// </summary>
        /// <param name="id">
        /// Transfer ID or JobId <see cref="System.String"/>
        /// </param>
        /// <param name="sourcePath">
        /// Source Path of the file to add <see cref="System.String"/>
        /// </param>
        /// <param name="destPath">
        /// Destination path <see cref="System.String"/>
        /// </param>
        public void addSource(String id, String sourcePath, String destPath)
        {
            // A range of 0 to 0 is passed for a whole-file add.
            addSource(id, sourcePath, destPath, 0, 0);
        }

        private class CSocketPacket
        {
            public System.Net.Sockets.Socket thisSocket;
            /// <summary>
            /// Caps a single read at 32 KB; longer messages arrive over several receives.
            /// </summary>
            public byte[] dataBuffer = new byte[32 * 1024];
        }

    }//Class def
}
