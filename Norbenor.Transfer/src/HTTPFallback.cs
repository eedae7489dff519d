/*
 * Holds the settings for HTTP fallback and turns them into a list of command-line option strings.
 * The constructor checks that any key or certificate path it is given exists, and throws
 * FaspManagerException if not. It keeps the port only if it is positive. buildCommandOptions
 * always begins with the fallback-enable flag, then adds a flag pair for each setting that is
 * present. An object made with the parameterless constructor has every setting off, so it yields
 * only that first flag.
 */
using System;
using System.Collections.Generic;
using Norbenor;
using System.IO;
using System.Net;

namespace Norbenor.Transfer
{
    public class HTTPFallback
    {
        private Boolean encodeAllAsJPEG = false;
        private String httpsKeyFileName = null;
        private String httpsCertFileName = null;
        private int httpPort;
        private EndPoint httpProxyAddress = null;

        public HTTPFallback()
        {
        }

        public HTTPFallback(int httpPort, Boolean encodeAllAsJPEG, String httpsKeyFileName, String httpsCertFileName,
                EndPoint httpProxyAddress)
        {

            // A null path skips the existence check and simply means that no key or certificate
            // option will be emitted.
            if ((httpsKeyFileName != null) && (!File.Exists(httpsKeyFileName)))
            {
                throw new FaspManagerException("Key file path should refer to existing real path " + httpsKeyFileName);
            }
            if ((httpsCertFileName != null) && (!File.Exists(httpsCertFileName)))
            {
                throw new FaspManagerException("Certificate file path should refer to existing real path" +
                        httpsCertFileName);
            }
            // A zero or negative port leaves httpPort at 0, which buildCommandOptions treats as
            // unset, so no -t pair is added.
            if (httpPort > 0)
            {
                this.httpPort = httpPort;
            }
            this.encodeAllAsJPEG = encodeAllAsJPEG;
            this.httpsKeyFileName = httpsKeyFileName;
            this.httpsCertFileName = httpsCertFileName;
            this.httpProxyAddress = httpProxyAddress;
        }

        internal List<string> buildCommandOptions()
        {
            List<string> options = new List<string>();
            options.Add("-y1"); //enable fallback

            if (this.encodeAllAsJPEG)
            {
                options.Add("-j1"); //encode JPEG
            }

            if (this.httpPort > 0)
            {
                options.Add("-t");
                options.Add(httpPort.ToString());
            }

            if (this.httpsKeyFileName != null)
            {
                options.Add("-Y");
                options.Add(this.httpsKeyFileName);
            }

            if (this.httpsCertFileName != null)
            {
                options.Add("-I");
                options.Add(this.httpsCertFileName);
            }

            if (this.httpProxyAddress != null)
            {
                String proxyUrl = null;
                // For host "proxy" with port 8080 this builds "proxy:8080"; a port of 0 or less
                // gives just "proxy".
                if (this.httpProxyAddress is DnsEndPoint)
                {
                    proxyUrl = ((DnsEndPoint)this.httpProxyAddress).Host;
                    int port = ((DnsEndPoint)this.httpProxyAddress).Port;
                    if (port > 0)
                    {
                        proxyUrl += ":" + port;
                    }
                }
                else if (this.httpProxyAddress is IPEndPoint)
                {
                    proxyUrl = this.httpProxyAddress.ToString();
                }
                // Any other EndPoint subtype leaves proxyUrl null, so no -x option is emitted.
                if (proxyUrl != null)
                {
                    options.Add("-x");
                    options.Add(proxyUrl);
                }
            }

            return options;
        }
    }
}
