using System.IO;
using System;

namespace IXVARO.Dps.Mail
{
    /// <summary>
    /// MIME type constants and Chilkat helpers for unwrapping signed or encrypted mail.
    /// </summary>
    public static class Smime
    {
        /// <summary>
        /// MIME type as specified in RFC 5751
        /// </summary>
        public const string ContentTypeSmimeSignature = "application/x-pkcs7-signature";

        /// <summary>
        /// MIME type as specified in RFC 5751
        /// </summary>
        public const string ContentTypeSmime = "application/x-pkcs7-mime";

        /// <summary>
        /// MIME type as specified in RFC 8551 
        /// </summary>
        public const string ContentTypeSmimeSignature2 = "application/pkcs7-signature";

        /// <summary>
        /// MIME type as specified in RFC 8551 
        /// </summary>
        public const string ContentTypeSmime2 = "application/pkcs7-mime";

        /// <summary>
        /// MIME type as specified in RFC 8551 
        /// </summary>
        public const string ContentTypeSmimeSignature3 = "multipart/signed";

        /// <summary>
        /// MIME type as specified in RFC 8551 
        /// </summary>
        public const string ContentTypeSmime3 = "multipart/signed";

        /// <summary>
        /// MIME type (PGP/MIME) as specified in RFC 2015
        /// </summary>
        public const string ContentTypeSmimeSignature4 = "application/pgp-signature";

        /// <summary>
        /// Chilkat imposes a 30-day trial period on its libraries unless this passnumber is sent.
        /// </summary>
        private const string ChilkatBundleKey = "CHILKAT_UNLOCK_CODE";

        /// <summary>
        /// Indicates whether a MIME type is specific to digital signatures
        /// </summary>
        /// <param name="mimeType"></param>
        /// <returns></returns>
        public static bool IsSignatureMimeType(string mimeType)
        {
            // Exact, case-sensitive comparison against the four signature types.
            return mimeType == ContentTypeSmimeSignature || mimeType == ContentTypeSmimeSignature2 || mimeType == ContentTypeSmimeSignature3 || mimeType == ContentTypeSmimeSignature4;
        }

        /// <summary>
        /// Takes a complete SMIME envelope and returns its contents.
        /// </summary>
        /// <param name="envelopeBytes"></param>
        public static byte[] UnwrapSmimeEnvelope(byte[] envelopeBytes)
        {
            var enc = new Chilkat.Mime();
            enc.UnlockComponent(ChilkatBundleKey);
            enc.LoadMimeBytes(envelopeBytes);

            // Detect multipart
            if (enc.ContentType.ToLower() == "multipart/mixed")
                return enc.GetMimeBytes();

            // With no parts, the whole envelope is decrypted as PKI data and the result is
            // reloaded before unwrapping.
            if (enc.NumParts == 0)
            {
                // The MIME does not appear to be an encrypted envelope.
                // Perhaps it was encrypted with a public key infrastructure (PKI).
                // In this case, Chilkat does not detect the digital envelope as a
                // message payload to be unwrapped, so intervention is needed.
                var cryptDeep = new Chilkat.Crypt2();
                cryptDeep.UnlockComponent(ChilkatBundleKey);
                cryptDeep.CryptAlgorithm = "pki";
                enc.LoadMimeBytes(cryptDeep.DecryptBytes(envelopeBytes));
            }

            enc = UnwrapSecurity(enc);

            // Detect encrypted private key
            if (enc.NumParts == 0)
                return null; // encrypted

            return enc.GetMimeBytes();

        }

        /// <summary>
        /// if they are accessible, unwraps a signed or encrypted email
        /// </summary>
        /// <param name="inputFile">MIME file to be unwrapped</param>
        /// <param name="unWrappedFile">Unwrapped target file</param>
        /// <returns>TRUE if directly readable, FALSE if private key is encrypted or something unexpected occurred</returns>
        public static bool UnwrapSmimeEnvelopeToFile(string inputFile, string unWrappedFile)
        {
            var encPart = new Chilkat.Mime();
            encPart.UnlockComponent(ChilkatBundleKey);
            // Line endings are normalized to CRLF before loading; see GetMimeString.
            encPart.LoadMime(GetMimeString(inputFile));

            //Detect multipart                        
            if (encPart.ContentType.ToLower() == "multipart/mixed")
                return false;

            if (encPart.NumParts == 0)
            {
                var cryptDeep = new Chilkat.Crypt2();
                cryptDeep.UnlockComponent(ChilkatBundleKey);
                cryptDeep.CryptAlgorithm = "pki";
                // The decrypted output goes to unWrappedFile, which is then reloaded as the
                // envelope.
                cryptDeep.CkDecryptFile(inputFile, unWrappedFile);

                encPart.LoadMimeFile(unWrappedFile);
            }

            encPart = UnwrapSecurity(encPart);

            // Detect encrypted private key
            if (encPart.NumParts == 0)
                return false; // encrypted

            return encPart.SaveMime(unWrappedFile);
        }

        /// <summary>
        /// Unwraps a copy and keeps whichever of the copy or the original has at least as many
        /// parts as before.
        /// </summary>
        public static Chilkat.Mime UnwrapSecurity(Chilkat.Mime wrappedEnvelope )
        {
            // Detect encrypted body
            if (wrappedEnvelope.NumParts == 0)
            {
                wrappedEnvelope.UnwrapSecurity();
                return wrappedEnvelope;
            }

            var originalNumParts = wrappedEnvelope.NumParts;
            var nextPart = new Chilkat.Mime();
            nextPart.UnlockComponent(ChilkatBundleKey);
            nextPart.LoadMimeBytes(wrappedEnvelope.GetMimeBytes());
            // If unwrapping fails, the unchanged copy is returned.
            if (!nextPart.UnwrapSecurity())
                return nextPart;

            return nextPart.NumParts >= originalNumParts ? nextPart : wrappedEnvelope;
        }

        private static string GetMimeString(string mimeFile)
        {
            // CRLF becomes CR, then every CR becomes CRLF, so "a\r\nb\rc" becomes "a\r\nb\r\nc".
            // Bare LF is left as is.
            return File.ReadAllText(mimeFile).Replace("\r\n", "\r").Replace("\r", "\r\n");
        }
    }
}
