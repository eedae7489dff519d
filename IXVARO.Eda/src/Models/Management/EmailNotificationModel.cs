using IXVARO.EdaData;
using IXVARO.EdaData.Management;
using IXVARO.EdaRepository.Management;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;

namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// A class that handles operations for the email notification objects.
    /// </summary>
    internal sealed class EmailNotificationModel : IEmailNotificationModel
    {
        /// <summary>
        /// Supplies SMTP settings for real notices and case names for test mails.
        /// </summary>
        private readonly IEdaEnvironment EdaEnvironment;
        private readonly IEmailNotificationRepository EmailNotificationRepo;

        /// <summary>
        /// Milliseconds a read waits for the SMTP server, so a server that never replies fails
        /// the session instead of blocking it.
        /// </summary>
        private const int SmtpReadTimeout = 30000;

        /// <summary>
        /// Default class constructor.
        /// </summary>
        /// <param name="emailNotificationRepository">The email notification repository to use.</param>
        /// <param name="edaEnvironment">The current Eda environment object.</param>
        internal EmailNotificationModel(IEmailNotificationRepository emailNotificationRepository, IEdaEnvironment edaEnvironment)
        {
            EmailNotificationRepo = emailNotificationRepository;
            EdaEnvironment = edaEnvironment;
        }

        /// <inheritdoc />
        public EmailNotification AddNotification(EmailNotification notification)
        {
            return EmailNotificationRepo.AddNotification(notification);
        }

        /// <inheritdoc />
        public EmailNotification AddNotification(string emailAddresses, int eventType, string? scope = null)
        {
            // Convenience overload: builds the entity and reuses the entity-based add, so both
            // paths return what the repository returns.
            var temp = new EmailNotification()
            {
                EmailAddresses = emailAddresses,
                EventType = eventType,
                Scope = scope
            };

            return AddNotification(temp);
        }

        /// <inheritdoc />
        public void DeleteAllNotifications()
        {
            EmailNotificationRepo.DeleteAllNotifications();
        }

        /// <inheritdoc />
        public void DeleteNotification(int id)
        {
            EmailNotificationRepo.DeleteNotification(id);
        }

        /// <inheritdoc />
        public ICollection<EmailNotificationEvent> GetAllEvents()
        {
            return EmailNotificationRepo.GetAllEvents();
        }

        /// <inheritdoc />
        public ICollection<EmailNotificationDisplayData> GetAllNotifications()
        {
            return EmailNotificationRepo.GetAllNotifications();
        }

        /// <inheritdoc />
        public string GetEventDescriptionForActivity(Activities activity)
        {
            return EmailNotificationRepo.GetEventDescriptionForActivity(activity);
        }

        /// <inheritdoc />
        public string GetEventDescriptionForEventType(int eventTypeId)
        {
            return EmailNotificationRepo.GetEventDescriptionForEventType(eventTypeId);
        }

        /// <inheritdoc />
        public EmailNotification? GetNotification(int id)
        {
            return EmailNotificationRepo.GetNotification(id);
        }

        /// <inheritdoc />
        public IEnumerable<EmailNotificationResult> SendNotifications(Activities activity, IEdaCase edaCase, string messageBody)
        {
            var results = new List<EmailNotificationResult>();

            // An empty description means the activity has no notification event, so nothing is
            // sent and an empty list is returned.
            var eventDescription = GetEventDescriptionForActivity(activity);
            if (string.IsNullOrEmpty(eventDescription))
            {
                return results;
            }

            // Recipients are looked up by activity and this case's uuid; each returned string may
            // itself hold several addresses.
            var emailAddreses = EmailNotificationRepo.GetEmailAddressesByActivityAndScope(activity, edaCase.Properties.Uuid);
            foreach (var email in emailAddreses)
            {
                // One SMTP session per address string; a failure on one is recorded in its result
                // and does not stop the rest.
                var success = SendNotificationEmail(email, messageBody, eventDescription, edaCase.Properties.Name, out var replyMessage);
                var result = new EmailNotificationResult()
                {
                    EmailAddresses = email,
                    ReplyMessage = replyMessage,
                    Success = success
                };
                results.Add(result);
            }

            return results;
        }

        /// <inheritdoc />
        public bool SendTestEmail(EmailNotification notification, string server, int port, bool useTlsSsl, string userId, string passwordRaw, out string replyMessage)
        {
            var eventDescription = GetEventDescriptionForEventType(notification.EventType);

            // A notification with no scope applies to every case, so the test mail names all cases
            // instead of one.
            var scopeDescription = string.IsNullOrEmpty(notification.Scope) ? "All Cases" : EdaEnvironment.CaseListings.GetNameOfCase(notification.Scope);

            // The test uses the server settings passed in, not the stored shared ones, so a
            // configuration can be checked before saving.
            return SendEmail(notification.EmailAddresses, "--- THIS IS A TEST NOTIFICATION ---", server, port, useTlsSsl, userId, passwordRaw, eventDescription, scopeDescription, out replyMessage);
        }

        /// <inheritdoc />
        public void UpdateNotification(EmailNotification notification)
        {
            EmailNotificationRepo.UpdateNotification(notification);
        }

        /// <inheritdoc />
        public bool ValidateConfiguration(string server, int port, string userId, string passwordRaw, bool useTlsSsl, out string replyMessage)
        {
            // Port 587 forces the TLS path even when TLS/SSL is off, because that port is handled
            // as STARTTLS.
            var useStartTls = UseStartTls(port);

            if (!useTlsSsl && !useStartTls)
            {
                return ValidateConnectionWithoutSsl(server, port, userId, passwordRaw, out replyMessage);
            }
            else
            {
                return ValidateConnectionWithSsl(server, port, userId, passwordRaw, out replyMessage);
            }
        }

        #region Private Methods

        /// <summary>
        /// Authenticates to an SMTP server.
        /// </summary>
        /// <param name="server">The SMTP server host name.</param>
        /// <param name="userId">The SMTP mail account to authenticate as.</param>
        /// <param name="passwordRaw">The password to use for authentication.</param>
        /// <param name="reader">The text reader to use for reading.</param>
        /// <param name="writer">The text writer to use for writing into the mail authentication process.</param>
        /// <param name="doInitialRead">Whether or not to manually read the first response from the server.</param>
        /// <param name="replyMessage">The final reply from the SMTP server after attempting authentication.</param>
        /// <returns>True if the authentication message was accepted by the SMTP server.</returns>
        private static bool Authenticate(string server, string userId, string passwordRaw, StreamReader reader, TextWriter writer, bool doInitialRead, out string replyMessage)
        {
            // On an implicit TLS or plain connection the 220 greeting must be consumed first;
            // after STARTTLS the server sends none, and reading would block.
            if (doInitialRead)
            {
                replyMessage = ReadBuffer(reader);
                if (GetSmtpReplyCode(replyMessage) != 220)
                {
                    if (string.IsNullOrWhiteSpace(replyMessage))
                    {
                        replyMessage = "Unable to connect to the SMTP server.";
                    }
                    return false;
                }
            }

            // EHLO is sent again on every call, including after STARTTLS, since the TLS upgrade
            // resets the session state.
            writer.WriteLine("EHLO " + server);
            replyMessage = ReadBuffer(reader);
            if (GetSmtpReplyCode(replyMessage) != 250)
            {
                if (string.IsNullOrEmpty(replyMessage))
                {
                    replyMessage = "SMTP server did not accept EHLO request.";
                }
                return false;
            }

            // With both user id and password empty, authentication is skipped and the EHLO success
            // alone counts as logged in.
            if (string.IsNullOrEmpty(userId) && string.IsNullOrEmpty(passwordRaw))
            {
                return true;
            }

            // AUTH LOGIN expects 334 prompts for the user then the password, each sent
            // base64-encoded, and 235 on success.
            writer.WriteLine("AUTH LOGIN");
            replyMessage = ReadBuffer(reader);
            if (GetSmtpReplyCode(replyMessage) != 334)
            {
                if (string.IsNullOrEmpty(replyMessage))
                {
                    replyMessage = "SMTP server did not accept AUTH LOGIN request.";
                }
                return false;
            }

            // UTF-8 then base64, as AUTH LOGIN expects; for example "ab" becomes "YWI=".
            writer.WriteLine(Convert.ToBase64String(Encoding.UTF8.GetBytes(userId)));
            replyMessage = ReadBuffer(reader);
            if (GetSmtpReplyCode(replyMessage) != 334)
            {
                if (string.IsNullOrEmpty(replyMessage))
                {
                    replyMessage = "SMTP server did not accept User Id entry.";
                }
                return false;
            }

            writer.WriteLine(Convert.ToBase64String(Encoding.UTF8.GetBytes(passwordRaw)));
            replyMessage = ReadBuffer(reader);
            if (GetSmtpReplyCode(replyMessage) != 235)
            {
                if (string.IsNullOrEmpty(replyMessage))
                {
                    replyMessage = "SMTP server did not accept Password entry.";
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines the SMTP reply code for a given SMTP message.
        /// </summary>
        /// <param name="smtpReplyMessage">The message sent from the remote SMTP server in response to a command.</param>
        /// <returns>The three-digit SMTP reply code.</returns>
        private static int GetSmtpReplyCode(string smtpReplyMessage)
        {
            // Any reply too short to hold a code is mapped to 500 so callers treat it as a
            // failure.
            if (string.IsNullOrEmpty(smtpReplyMessage) || smtpReplyMessage.Length < 3)
            {
                return 500;
            }

            // Only the first three characters are parsed; a non-numeric start also yields 500.
            return int.TryParse(smtpReplyMessage.Substring(0, 3), out var replyCode)
                ? replyCode : 500;
        }

        /// <summary>
        /// Reads the remote client buffer using the StreamReader class.
        /// </summary>
        /// <param name="reader">The StreamReader to use.</param>
        /// <returns>A response from the StreamReader.</returns>
        private static string ReadBuffer(StreamReader reader)
        {
            // Reads of up to 4096 chars are repeated until the final line of a multi-line reply
            // has arrived.
            var buffer = new char[4096];
            var readFromBuffer = reader.Read(buffer, 0, buffer.Length);
            var received = new StringBuilder(new string(buffer, 0, readFromBuffer));
            while (readFromBuffer > 0 && !IsCompleteReply(received.ToString()))
            {
                readFromBuffer = reader.Read(buffer, 0, buffer.Length);
                received.Append(buffer, 0, readFromBuffer);
            }
            // Buffered data is discarded so leftover text is not mistaken for the reply to the
            // next command.
            reader.DiscardBufferedData();
            var javaReply = new char[received.Length];
            received.CopyTo(0, javaReply, 0, received.Length);
            return new string(javaReply);
        }

        /// <summary>
        /// Determines whether the text read so far ends with the final line of an SMTP reply.
        /// </summary>
        /// <param name="reply">The text read so far.</param>
        /// <returns>True if the last line is complete and is not a continuation line.</returns>
        private static bool IsCompleteReply(string reply)
        {
            if (!reply.EndsWith("\n", StringComparison.Ordinal))
            {
                return false;
            }

            var lines = reply.TrimEnd('\r', '\n').Split('\n');
            var last = lines[lines.Length - 1].TrimEnd('\r');
            return last.Length < 4 || last[3] != '-';
        }

        /// <summary>
        /// Performs the required STARTTLS pre-authentication steps of connecting to the
        /// remote SMTP server.
        /// </summary>
        /// <param name="reader">The text reader to use for reading.</param>
        /// <param name="writer">The text writer to use for writing into the mail authentication process.</param>
        /// <param name="server">The SMTP server host name.</param>
        /// <param name="replyMessage">The final reply from the SMTP server after attempting authentication.</param>
        /// <returns>True if the authentication message was accepted by the SMTP server.</returns>
        private static bool StartTlsPreAuthentication(StreamReader reader, TextWriter writer, string server, out string replyMessage)
        {
            // Runs on the plain stream before TLS: greeting 220, EHLO 250, then STARTTLS 220; only
            // after that is the TLS handshake started.
            replyMessage = ReadBuffer(reader);

            if (GetSmtpReplyCode(replyMessage) != 220)
            {
                if (string.IsNullOrWhiteSpace(replyMessage))
                {
                    replyMessage = "Unable to connect to the SMTP server.";
                }
                return false;
            }

            writer.WriteLine("EHLO " + server);
            replyMessage = ReadBuffer(reader);
            if (GetSmtpReplyCode(replyMessage) != 250)
            {
                if (string.IsNullOrEmpty(replyMessage))
                {
                    replyMessage = "SMTP server did not accept EHLO request.";
                }
                return false;
            }

            writer.WriteLine("STARTTLS");
            replyMessage = ReadBuffer(reader);
            if (GetSmtpReplyCode(replyMessage) != 220)
            {
                if (string.IsNullOrEmpty(replyMessage))
                {
                    replyMessage = "SMTP server did not accept STARTTLS request.";
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if we should use a STARTTLS connection based on the port.
        /// </summary>
        /// <param name="port">The port to check.</param>
        /// <returns>True if we should use STARTTLS for this port.</returns>
        private static bool UseStartTls(int port)
        {
            // Only 587 selects STARTTLS; any other port with TLS on is treated as implicit TLS
            // from the first byte.
            return port == 587;
        }

        /// <summary>
        /// Connect to a remote SMTP server.
        /// </summary>
        /// <param name="server">The SMTP server host name.</param>
        /// <param name="port">The port to connect to.</param>
        /// <param name="userId">The SMTP mail account to authenticate as.</param>
        /// <param name="passwordRaw">The password to use for authentication.</param>
        /// <param name="replyMessage">The final reply from the SMTP server after attempting authentication.</param>
        /// <returns>True if we were able to successfully establish a connection to the SMTP server.</returns>
        private static bool ValidateConnectionWithoutSsl(string server, int port, string userId, string passwordRaw, out string replyMessage)
        {
            using var client = new TcpClient { ReceiveTimeout = SmtpReadTimeout };

            try
            {
                client.Connect(server, port);

                using (var clientStream = client.GetStream())
                using (var reader = new StreamReader(clientStream))
                using (var writer = new StreamWriter(clientStream) { AutoFlush = true })
                {
                    // Reading the greeting is required on a plain connection, hence doInitialRead
                    // is true.
                    if (!Authenticate(server, userId, passwordRaw, reader, writer, true, out replyMessage))
                    {
                        return false;
                    }

                    // QUIT must return 221 for validation to pass, so a server that drops without
                    // replying counts as a failure.
                    writer.WriteLine("QUIT");
                    replyMessage = ReadBuffer(reader);
                    if (GetSmtpReplyCode(replyMessage) != 221)
                    {
                        if (string.IsNullOrEmpty(replyMessage))
                        {
                            replyMessage = "SMTP server did not accept QUIT request.";
                        }
                        return false;
                    }
                }
            }
            catch (SocketException)
            {
                replyMessage = "Invalid connection parameters";
                return false;
            }
            catch (Exception ex)
            {
                replyMessage = ex.Message;
                return false;
            }

            // Success replaces the last server reply with a fixed text, so callers never see the
            // 221 reply.
            replyMessage = "250 OK";
            return true;
        }

        /// <summary>
        /// Connect to a remote SMTP server via TLS/SSL.
        /// </summary>
        /// <param name="server">The SMTP server host name.</param>
        /// <param name="port">The port to connect to.</param>
        /// <param name="userId">The SMTP mail account to authenticate as.</param>
        /// <param name="passwordRaw">The password to use for authentication.</param>
        /// <param name="replyMessage">The final reply from the SMTP server after attempting authentication.</param>
        /// <returns>True if we were able to successfully establish a connection to the SMTP server.</returns>
        private static bool ValidateConnectionWithSsl(string server, int port, string userId, string passwordRaw, out string replyMessage)
        {
            var useStartTls = UseStartTls(port);
            using var client = new TcpClient { ReceiveTimeout = SmtpReadTimeout };
            try
            {
                client.Connect(server, port);

                using (var clientStream = client.GetStream())
                using (var reader = new StreamReader(clientStream))
                using (var writer = new StreamWriter(clientStream) { AutoFlush = true })
                using (var sslStream = new SslStream(clientStream))
                {
                    if (useStartTls && !StartTlsPreAuthentication(reader, writer, server, out replyMessage))
                    {
                        return false;
                    }

                    // Handshake against the host name given, so the certificate must match that
                    // name.
                    sslStream.AuthenticateAsClient(server);

                    using (var sslReader = new StreamReader(sslStream))
                    using (var sslWriter = new StreamWriter(sslStream) { AutoFlush = true })
                    {
                        // If we're using a STARTTLS connection then we don't want to read the SMTP server EHLO reply.
                        //   Whereas in the case of an SSL only connection, we need to read that initial EHLO reply.
                        if (!Authenticate(server, userId, passwordRaw, sslReader, sslWriter, !useStartTls, out replyMessage))
                        {
                            return false;
                        }

                        sslWriter.WriteLine("QUIT");
                        replyMessage = ReadBuffer(sslReader);
                        if (GetSmtpReplyCode(replyMessage) != 221)
                        {
                            if (string.IsNullOrEmpty(replyMessage))
                            {
                                replyMessage = "SMTP server did not accept QUIT request.";
                            }
                            return false;
                        }
                    }
                }
            }
            catch (SocketException)
            {
                replyMessage = "Invalid connection parameters";
                return false;
            }
            catch (IOException)
            {
                replyMessage = "SSL authentication error";
                return false;
            }
            catch (Exception ex)
            {
                replyMessage = ex.Message;
                return false;
            }

            replyMessage = "250 OK";
            return true;
        }

        /// <summary>
        /// Sends an email to the given email addresses regarding an activity that has occurred on a case.
        /// </summary>
        /// <param name="emailAddresses">The recipient email addresses.</param>
        /// <param name="bodyText">The body of the email message.</param>
        /// <param name="eventTypeDescription">The event type.</param>
        /// <param name="caseName">The case name that the activity occurred on.</param>
        /// <param name="replyMessage">The final reply from the SMTP server after sending the message.</param>
        /// <returns>True if the message was accepted by EDA's SMTP relay service.</returns>
        private bool SendEmail(string emailAddresses, string bodyText,
            string eventTypeDescription, string caseName, out string replyMessage)
        {
            var server = EdaEnvironment.SharedProperties.NotificationsSmtpServer;
            var port = EdaEnvironment.SharedProperties.NotificationsSmtpPort;
            var useTlsSsl = EdaEnvironment.SharedProperties.NotificationsSmtpUseTlsSsl;
            var userId = EdaEnvironment.SharedProperties.NotificationsSmtpUserId;
            var passwordRaw = EdaEnvironment.SharedProperties.NotificationsSmtpPasswordRaw;

            return SendEmail(emailAddresses, bodyText, server, port, useTlsSsl, userId, passwordRaw, eventTypeDescription, caseName, out replyMessage);
        }

        /// <summary>
        /// Relays an SMTP message to a remote server.
        /// </summary>
        /// <param name="emailAddresses">The recipient email addresses.</param>
        /// <param name="bodyText">The body text of the email notification.</param>
        /// <param name="server">The SMTP server host name.</param>
        /// <param name="port">The port to connect to.</param>
        /// <param name="userId">The SMTP mail account to authenticate as.</param>
        /// <param name="passwordRaw">The password to use for authentication.</param>
        /// <param name="eventTypeDescription">The event type that triggered the notification.</param>
        /// <param name="caseName">The case where the event occurred.</param>
        /// <param name="replyMessage">The final reply from the SMTP server after attempting to relay the email notification.</param>
        /// <returns>True if we were able to successfully relay the mail message.</returns>
        private bool SendEmail(string emailAddresses, string bodyText, string server, int port, bool useTlsSsl,
            string userId, string passwordRaw, string eventTypeDescription, string caseName, out string replyMessage)
        {
            // Example: event "Export" on case "Smith" gives "EDA Notification: [Export] on
            // [Smith]".
            var subject = $"EDA Notification: [{eventTypeDescription}] on [{caseName}]";
            var useStartTls = UseStartTls(port);

            // Same choice as validation: plain only when TLS is off and the port is not 587.
            if (!useTlsSsl && !useStartTls)
            {
                return SendEmailWithoutSsl(emailAddresses, subject, bodyText, server, port, userId, passwordRaw, out replyMessage);
            }
            else
            {
                return SendEmailWithSsl(emailAddresses, subject, bodyText, server, port, userId, passwordRaw, out replyMessage);
            }
        }

        /// <summary>
        /// Sends a mail message via a connection to a remote SMTP server.
        /// </summary>
        /// <param name="emailAddresses">The recipient email addresses.</param>
        /// <param name="subject">The subject of the email notification.</param>
        /// <param name="bodyText">The message body of the email notification.</param>
        /// <param name="server">The SMTP server host name.</param>
        /// <param name="port">The port to connect to.</param>
        /// <param name="userId">The SMTP mail account to authenticate as.</param>
        /// <param name="passwordRaw">The password to use for authentication.</param>
        /// <param name="replyMessage">The final reply from the SMTP server after attempting to relay the email notification.</param>
        /// <returns>True if we were able to successfully relay the mail message.</returns>
        private bool SendEmailWithoutSsl(string emailAddresses, string subject, string bodyText, string server, int port,
            string userId, string passwordRaw, out string replyMessage)
        {
            using var client = new TcpClient { ReceiveTimeout = SmtpReadTimeout };
            try
            {
                client.Connect(server, port);

                using (var clientStream = client.GetStream())
                using (var reader = new StreamReader(clientStream))
                using (var writer = new StreamWriter(clientStream) { AutoFlush = true })
                {
                    if (!Authenticate(server, userId, passwordRaw, reader, writer, true, out replyMessage))
                    {
                        return false;
                    }

                    // The SMTP user id doubles as the sender address in MAIL FROM and the From
                    // header.
                    if (!SendMailMessage(reader, writer, userId, emailAddresses, subject, bodyText, out replyMessage))
                    {
                        return false;
                    }

                    writer.WriteLine("QUIT");
                    replyMessage = ReadBuffer(reader);
                    if (GetSmtpReplyCode(replyMessage) != 221)
                    {
                        if (string.IsNullOrEmpty(replyMessage))
                        {
                            replyMessage = "SMTP server did not accept QUIT request.";
                        }
                        return false;
                    }
                }
            }
            catch (SocketException)
            {
                replyMessage = "Invalid connection parameters";
                return false;
            }
            catch (Exception ex)
            {
                replyMessage = ex.Message;
                return false;
            }

            replyMessage = "250 OK";
            return true;
        }

        /// <summary>
        /// Sends a notification message via a connection to a remote SMTP server over SSL.
        /// </summary>
        /// <param name="emailAddresses">The recipient email addresses.</param>
        /// <param name="subject">The subject of the email notification.</param>
        /// <param name="bodyText">The message body of the email notification.</param>
        /// <param name="server">The SMTP server host name.</param>
        /// <param name="port">The port to connect to.</param>
        /// <param name="userId">The SMTP mail account to authenticate as.</param>
        /// <param name="passwordRaw">The password to use for authentication.</param>
        /// <param name="replyMessage">The final reply from the SMTP server after attempting to relay the email notification.</param>
        /// <returns>True if we were able to successfully relay the mail message.</returns>
        private bool SendEmailWithSsl(string emailAddresses, string subject, string bodyText, string server, int port, string userId, string passwordRaw, out string replyMessage)
        {
            var useStartTls = UseStartTls(port);
            using var client = new TcpClient { ReceiveTimeout = SmtpReadTimeout };
            try
            {
                client.Connect(server, port);

                using (var clientStream = client.GetStream())
                using (var reader = new StreamReader(clientStream))
                using (var writer = new StreamWriter(clientStream) { AutoFlush = true })
                using (var sslStream = new SslStream(clientStream))
                {
                    if (useStartTls && !StartTlsPreAuthentication(reader, writer, server, out replyMessage))
                    {
                        return false;
                    }

                    sslStream.AuthenticateAsClient(server);

                    using (var sslReader = new StreamReader(sslStream))
                    using (var sslWriter = new StreamWriter(sslStream) { AutoFlush = true })
                    {
                        // If we're using a STARTTLS connection then we don't want to read the SMTP server EHLO reply.
                        //   Whereas in the case of an SSL only connection, we need to read that initial EHLO reply.
                        if (!Authenticate(server, userId, passwordRaw, sslReader, sslWriter, !useStartTls, out replyMessage))
                        {
                            return false;
                        }

                        if (!SendMailMessage(sslReader, sslWriter, userId, emailAddresses, subject, bodyText, out replyMessage))
                        {
                            return false;
                        }

                        sslWriter.WriteLine("QUIT");
                        replyMessage = ReadBuffer(sslReader);
                        if (GetSmtpReplyCode(replyMessage) != 221)
                        {
                            if (string.IsNullOrEmpty(replyMessage))
                            {
                                replyMessage = "SMTP server did not accept QUIT request.";
                            }
                            return false;
                        }
                    }
                }
            }
            catch (SocketException)
            {
                replyMessage = "Invalid connection parameters";
                return false;
            }
            catch (AuthenticationException)
            {
                replyMessage = "SSL authentication error";
                return false;
            }
            catch (Exception ex)
            {
                replyMessage = ex.Message;
                return false;
            }

            replyMessage = "250 OK";
            return true;
        }

        /// <summary>
        /// Sends the SMTP mail message content.
        /// </summary>
        /// <param name="reader">The text reader to use for reading.</param>
        /// <param name="writer">The text writer to use for writing into the mail authentication process.</param>
        /// <param name="userId">The SMTP mail account to authenticate as.</param>
        /// <param name="emailAddresses">The recipient email addresses.</param>
        /// <param name="subject">The subject of the email notification.</param>
        /// <param name="bodyText">The message body of the email notification.</param>
        /// <param name="replyMessage">The final reply from the SMTP server after attempting to relay the email notification.</param>
        /// <returns>True if the mail message contents were accepted by the SMTP server.</returns>
        private bool SendMailMessage(StreamReader reader, TextWriter writer, string userId,
            string emailAddresses, string subject, string bodyText, out string replyMessage)
        {
            // Split the email addresses.
            var splitEmailAddresses = emailAddresses.Split(new char[] { ',', ';' });

            // Line breaks are replaced so a value cannot end the command line early and inject
            // another SMTP command.
            writer.WriteLine("MAIL FROM:<" + RemoveLineBreaks(userId) + ">");
            replyMessage = ReadBuffer(reader);
            if (GetSmtpReplyCode(replyMessage) != 250)
            {
                if (string.IsNullOrEmpty(replyMessage))
                {
                    replyMessage = "SMTP server did not accept MAIL FROM request.";
                }
                return false;
            }

            foreach (var emailAddress in splitEmailAddresses)
            {
                // Any refused recipient aborts the whole message, even if earlier recipients were
                // accepted.
                writer.WriteLine("RCPT TO:<" + RemoveLineBreaks(emailAddress).Trim() + ">");
                replyMessage = ReadBuffer(reader);
                if (GetSmtpReplyCode(replyMessage) != 250)
                {
                    if (string.IsNullOrEmpty(replyMessage))
                    {
                        replyMessage = "SMTP server did not accept RCPT TO request.";
                    }
                    return false;
                }
            }

            writer.WriteLine("DATA");
            replyMessage = ReadBuffer(reader);
            if (GetSmtpReplyCode(replyMessage) != 354)
            {
                if (string.IsNullOrEmpty(replyMessage))
                {
                    replyMessage = "SMTP server did not accept DATA request.";
                }
                return false;
            }

            // The local time is written in the current culture's default format.
            writer.WriteLine($"Date: {DateTime.Now}");
            writer.WriteLine("From: " + RemoveLineBreaks(userId));
            writer.WriteLine("Subject: " + RemoveLineBreaks(subject));
            writer.WriteLine("To: " + RemoveLineBreaks(emailAddresses));
            // The blank line ends the headers; everything after it is body.
            writer.WriteLine();
            WriteMessageBody(writer, bodyText);
            // A line holding only a period ends DATA; the body writer doubles leading periods so
            // no body line can end it early.
            writer.WriteLine(".");
            replyMessage = ReadBuffer(reader);
            if (GetSmtpReplyCode(replyMessage) != 250)
            {
                if (string.IsNullOrEmpty(replyMessage))
                {
                    replyMessage = "SMTP server did not accept message contents entry.";
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces line break characters so that a value stays on a single SMTP line.
        /// </summary>
        /// <param name="value">The value to write.</param>
        /// <returns>The value without carriage returns or line feeds.</returns>
        private static string RemoveLineBreaks(string value)
        {
            // Null becomes empty, and each CR or LF becomes a space, so "a\r\nb" becomes "a  b".
            return (value ?? string.Empty).Replace("\r", " ").Replace("\n", " ");
        }

        /// <summary>
        /// Writes the message body line by line, doubling a leading period as SMTP requires.
        /// </summary>
        /// <param name="writer">The text writer to use.</param>
        /// <param name="bodyText">The message body of the email notification.</param>
        private static void WriteMessageBody(TextWriter writer, string bodyText)
        {
            // All three line-ending styles are split so each body line goes out with the writer's
            // own line ending.
            var lines = (bodyText ?? string.Empty).Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            foreach (var line in lines)
            {
                // For example ".end" is sent as "..end", and the server strips the extra period.
                writer.WriteLine(line.StartsWith(".", StringComparison.Ordinal) ? "." + line : line);
            }
        }

        /// <summary>
        /// Sends an email to the given email addresses regarding an activity that has occurred on a case.
        /// </summary>
        /// <param name="emailAddresses">The recipient email addresses.</param>
        /// <param name="messageBody">The body of the email message.</param>
        /// <param name="eventTypeDescription">The event type that triggered the notification.</param>
        /// <param name="caseName">The name of the case the event occurred on.</param>
        /// <param name="replyMessage">The final reply from the SMTP server after sending the message.</param>
        /// <returns>True if the message was accepted by EDA's SMTP relay service.</returns>
        private bool SendNotificationEmail(string emailAddresses, string messageBody, string eventTypeDescription,
            string caseName, out string replyMessage)
        {
            // Uses the stored shared SMTP settings, unlike the test mail which takes them as
            // arguments.
            return SendEmail(emailAddresses, messageBody, eventTypeDescription, caseName, out replyMessage);
        }

        #endregion Private Methods
    }
}
