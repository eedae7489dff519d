/*
 * Holds one source path and an optional destination path, each checked when the pair is built. The
 * single-path constructor sets the destination to an empty string. The two-path constructor needs
 * both paths to be non-blank, and both must be directories or both files, judged by a trailing
 * slash.
 */
using System;
using System.Security;

namespace Norbenor.Transfer
{
    class PathPair
    {
        private String _src;
        private String _dest;
        internal String Source { get { return _src; } }
        internal String Destination { get { return _dest; } }

        internal PathPair(String inSrc)
        {
            if (string.IsNullOrEmpty(inSrc))
            {
                throw new VerificationException("Source cannot be blank");
            }
            _src = inSrc;
            _dest = "";
        }

        internal PathPair(PathPair inPair)
        {
            _src = inPair.Source;
            _dest = inPair.Destination;
        }

        internal PathPair(String inSrc,
                String inDest)
        {
            // The single | runs both checks. Whitespace-only strings count as blank here, but the
            // single-path constructor rejects only null or empty.
            if (isEmpty(inSrc) | isEmpty(inDest))
            {
                throw new VerificationException("You cannot pass a blank src or blank destination");
            }
            // Accepts "a/" with "b/" and "a.txt" with "b.txt"; "a/" with "b.txt" throws.
            if ((inDest.EndsWith("/") & inSrc.EndsWith("/"))
                    | (!inDest.EndsWith("/") & !inSrc.EndsWith("/")))
            {
                _src = inSrc;
                _dest = inDest;
            }
            else
            {
                throw new VerificationException("Pairs can either be BOTH directories or BOTH files, you cannot mix and match");
            }

        }

        private bool isEmpty(String inString)
        {
            if (inString == null || inString.Trim().Length <= 0)
            {
                return true;
            }
            return false;
        }
    }
}
