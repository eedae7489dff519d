// Stand-in for Chilkat.Ftp2 (Chilkat's .NET Framework library, not served by any registry): the
// FTP client members its callers use. The transfer is real: connect, log in, make and change the
// remote directory and upload (with resume when RestartNext is set) go through the served FluentFTP
// client. Errors are kept in LastErrorText and, as Chilkat does, in LastErrorXml.
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Xml.Linq;
using FluentFTP;
using FluentFTP.Exceptions;

namespace Chilkat
{
    public class Ftp2 : IDisposable
    {
        private FtpClient client;

        public string Hostname { get; set; } = string.Empty;

        public int Port { get; set; } = 21;

        public string Username { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        /// <summary>
        /// Never read here, so it changes nothing, unlike Chilkat, where setting it changes how
        /// long transfers are handled.
        /// </summary>
        public bool LargeFileMeasures { get; set; }

        /// <summary>When true the next upload resumes the remote partial file; reset after it.</summary>
        public bool RestartNext { get; set; }

        /// <summary>0 success, 1 empty host name, 2 host not found, 5 internal failure,
        /// 6 connect timed out, 7 connect rejected, 301 login failure.</summary>
        public int ConnectFailReason { get; private set; }

        public string LastErrorText { get; private set; } = string.Empty;

        public string LastErrorXml
        {
            get
            {
                var log = new XElement("ChilkatLog");
                if (!string.IsNullOrEmpty(LastErrorText))
                {
                    log.Add(new XElement("error", LastErrorText));
                }
                return log.ToString(SaveOptions.DisableFormatting);
            }
        }

        public bool Connect()
        {
            LastErrorText = string.Empty;
            ConnectFailReason = 0;
            if (string.IsNullOrEmpty(Hostname))
            {
                return Fail(1, "Connect: the host name is empty.");
            }
            try
            {
                client?.Dispose();
                client = new FtpClient(Hostname, Username, Password, Port);
                client.Connect();
                return true;
            }
            catch (FtpAuthenticationException ex)
            {
                return Fail(301, "Connect: login failed: " + ex.Message);
            }
            catch (TimeoutException ex)
            {
                return Fail(6, "Connect: timed out: " + ex.Message);
            }
            catch (SocketException ex)
            {
                return Fail(ex.SocketErrorCode == SocketError.HostNotFound ? 2 : 7, "Connect: " + ex.Message);
            }
            catch (Exception ex)
            {
                return Fail(ex.InnerException is SocketException ? 7 : 5, "Connect: " + ex.Message);
            }
        }

        public bool CreateRemoteDir(string dir)
        {
            return Call("CreateRemoteDir", () => client.CreateDirectory(dir, false));
        }

        public bool ChangeRemoteDir(string dir)
        {
            return Call("ChangeRemoteDir", () =>
            {
                client.SetWorkingDirectory(dir);
                return true;
            });
        }

        /// <summary>
        /// Returns a task that uploads localPath to remotePath (relative to the current remote
        /// directory) once it is Run, logging SendByteCount and SendBytesPerSec as it goes.
        /// </summary>
        public Task PutFileAsync(string localPath, string remotePath)
        {
            bool resume = RestartNext;
            RestartNext = false;
            return new Task(task =>
            {
                if (client == null || !client.IsConnected)
                {
                    LastErrorText = "PutFile: not connected to an FTP server.";
                    task.LastErrorText = LastErrorText;
                    return false;
                }
                try
                {
                    FtpStatus status = client.UploadFile(localPath, remotePath,
                        resume ? FtpRemoteExists.Resume : FtpRemoteExists.Overwrite, false, FtpVerify.None,
                        progress =>
                        {
                            if (task.Canceled)
                            {
                                throw new OperationCanceledException("PutFile: canceled.");
                            }
                            task.AddProgressInfo("SendByteCount", progress.TransferredBytes.ToString(CultureInfo.InvariantCulture));
                            task.AddProgressInfo("SendBytesPerSec", ((long)progress.TransferSpeed).ToString(CultureInfo.InvariantCulture));
                        });
                    if (status == FtpStatus.Failed)
                    {
                        LastErrorText = "PutFile: the upload of " + localPath + " failed.";
                        task.LastErrorText = LastErrorText;
                        return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    LastErrorText = "PutFile: " + (ex.InnerException ?? ex).Message;
                    task.LastErrorText = LastErrorText;
                    return false;
                }
            });
        }

        public bool Disconnect()
        {
            return Call("Disconnect", () =>
            {
                client.Disconnect();
                return true;
            });
        }

        public void Dispose()
        {
            client?.Dispose();
            client = null;
        }

        private bool Call(string method, Func<bool> call)
        {
            if (client == null)
            {
                LastErrorText = method + ": not connected to an FTP server.";
                return false;
            }
            try
            {
                LastErrorText = string.Empty;
                if (call()) return true;
                LastErrorText = method + ": the server refused the request.";
                return false;
            }
            catch (Exception ex)
            {
                LastErrorText = method + ": " + ex.Message;
                return false;
            }
        }

        private bool Fail(int reason, string message)
        {
            ConnectFailReason = reason;
            LastErrorText = message;
            client?.Dispose();
            client = null;
            return false;
        }
    }
}
