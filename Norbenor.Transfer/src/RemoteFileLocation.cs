using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Norbenor.Transfer
{
    /// <summary>
    /// RemoteFileLocation object
    /// </summary>
    /// <remarks>An object containing the source or destination file information and credentials of a remote machine.</remarks>
    /// <param name="host">The IP Address or hostname of the remote system</param>
    /// <param name="user"> The username on the remote system which is associated with the specified password.</param>
    /// <param name="password"> The password on the remote system which is associated with the specified user.</param>
    public class RemoteFileLocation : FileLocation
    {
        /// <summary>
        /// The remote fasp_server Host.
        /// </summary>
        protected string host;
        /// <summary>
        /// The name of the passkey file that the user has specified. In this case, ascp uses token-based authentication.
        /// </summary>	
        protected string identity;
        /// <summary>
        /// The remote user password.
        /// </summary>
        protected string password;
        /// <summary>
        /// The remote fasp_server username.
        /// </summary>
        protected string user;

        public RemoteFileLocation(string host, string user, string password)
        {
            // All three values are required for password authentication; an empty password is
            // rejected.
            if (host == null || host == String.Empty)
            {
                throw new ArgumentException("Null or zero-length string invalid", "host");
            }
            if (user == null || user == String.Empty)
            {
                throw new ArgumentException("Null or zero-length string invalid", "user");
            }
            if (password == null || password == String.Empty)
            {
                throw new ArgumentException("Null or zero-length string invalid", "password");
            }
            // IPv6 potentialy comes in the form of [2001:db8::f632:aafc:987c:11cf] but is 
            // practically used in ascp as 2001:db8::f632:aafc:987c:11cf so strip the brackets.
            this.host = host.Replace("[", "").Replace("]", "");
            this.user = user;
            this.password = password;
        }

        public RemoteFileLocation(string host, string user, string identity, string passphrase)
        {
            if (host == null || host == String.Empty)
            {
                throw new ArgumentException("Null or zero-length string invalid", "host");
            }
            if (user == null || user == String.Empty)
            {
                throw new ArgumentException("Null or zero-length string invalid", "user");
            }
            if (identity == null || identity == String.Empty)
            {
                throw new ArgumentException("Null or zero-length string invalid", "identity");
            }
            // Brackets are stripped here too, so both constructors give IsHostIPv6 the same host
            // form.
            this.host = host.Replace("[", "").Replace("]", "");
            this.user = user;
            this.identity = identity;
            // The passphrase may be null or empty; only the identity file is required for key
            // authentication.
            this.password = passphrase;
        }

        /// <summary>
        /// Checks if the host value for this object is an IPv6 address
        /// </summary>
        /// <returns> True if the host address is an IPv6 address; false otherwise.</returns>
        public bool IsHostIPv6()
        {
            IPAddress address;
            // A hostname fails to parse and counts as not IPv6, so name-based hosts never get the
            // "-6" flag.
            if (IPAddress.TryParse(host, out address))
            {
                if (address.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Accessor for the host value
        /// </summary>
        /// <returns>The Remote host value. (see class documentation)</returns>
        public string getHost()
        {
            return host;
        }

        /// <summary>
        /// Accessor for the user value
        /// </summary>
        /// <returns>The Remote user value. (see class documentation)</returns>
        public string getUser()
        {
            return user;
        }

        /// <summary>
        /// Accessor for the identity value
        /// </summary>
        /// <returns>The Remote identity value. (see class documentation)</returns>
        public string getIdentity()
        {
            return identity;
        }

        /// <summary>
        /// Accessor for the password value
        /// </summary>
        /// <returns> The Remote password value. (see class documentation)</returns>
        public string getPassword()
        {
            return password;
        }

        /// <summary>
        /// Sets a byte range for partial file transfer (only valid if a single file is specified)
        /// </summary>
        /// <param name="start"> The start byte of the range</param>
        /// <param name="end"> The end byte of the range</param>
        public void setByteRange(long start, long end)
        {
            // No check is made that start is at most end or that either value is non-negative.
            this.start = start;
            this.end = end;
        }

        /// <summary>
        /// Returns the command line to use the specified byte range.
        /// </summary>
        /// <returns> A String expressing the byte range</returns>
        internal protected string getRangeCmdString()
        {
            return "-@" + start + ":" + end;
        }

        /// <summary>
        /// Detects if the file location specifies a partial file transfer.
        /// </summary>
        /// <returns>True if a partial transfer is specified (in setByteRange()); fals otherwise.</returns>
        public bool IsPartialFileTransfer()
        {
            // A range of 0 to 0 cannot be expressed, because both zeros mean "no range".
            return start != 0 || end != 0;
        }

        /// <summary>
        /// The byte at which to stop reading from the file. 0 means no-op
        /// </summary>
        private long end = 0;
        /// <summary>
        /// The byte at which to start reading from the file. 0 means the beginning of the file
        /// </summary>
        private long start = 0;

    }
}
