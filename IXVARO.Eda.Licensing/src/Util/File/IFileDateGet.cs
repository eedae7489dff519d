/*
 * Returns a date for a file path; PerpetualLicenseVerifier compares it with the maintenance
 * expiration.
 */
using System;

namespace IXVARO.Eda.Licensing.Util.File
{
    internal interface IFileDateGet
    {
        DateTime GetDate(string filepath);
    }
}
