/*
 * Contract for the license lifecycle against a named server: checking features out and in (one or
 * all), validating what is checked out, and undocking or redocking.
 */
using IXVARO.Licensing.Core.Managers;
using System;
using System.Collections.Generic;

namespace IXVARO.Licensing.Models
{
    internal interface ILicenseModel
    {
        bool AreCheckedOutLicensesValid(string licenseServer);

        void CheckIn(string licenseServer, string featureName);

        void CheckInAll(string licenseServer);

        void CheckOut(string licenseServer, string featureName, string version);

        Dictionary<string, int> ReDock(string licenseServer);

        /// <summary>
        /// Takes the expiration as an absolute DateTime, while the lower-level undock contracts
        /// take a day count.
        /// </summary>
        UndockResult UnDock(string licenseServer, string featureName, DateTime expiration);
    }
}
