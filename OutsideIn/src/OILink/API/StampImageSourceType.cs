/*
 * Whether a stamp image comes from a file or from a Uri.
 */
using System;
using System.IO;

namespace OILink.API
{
    public enum StampImageSourceType
    {
        File,
        Uri
    }
}
