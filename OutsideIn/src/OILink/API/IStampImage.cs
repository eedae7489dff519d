/*
 * A named stamp image found either by FileInfo or by Uri, as SourceType indicates.
 */
using System;
using System.IO;

namespace OILink.API
{
    public interface IStampImage
    {
        string Name { get; }

        StampImageSourceType SourceType { get; }

        FileInfo StampFileInfo { get; }

        Uri StampUri { get; }
    }
}
