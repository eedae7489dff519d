/*
 * URL-encodes an absolute path string and returns it as a Uri.
 */
using System;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.DataLake
{
    internal interface IUrlPathEncoder
    {
        Uri UrlEncode(string absolutePath);
    }
}
