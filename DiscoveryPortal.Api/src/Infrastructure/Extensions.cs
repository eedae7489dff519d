/*
 * Helpers that wrap any exception in the portal's known or unauthorized exception types. They keep
 * its message and pass the original exception in as well.
 */
using System;
using System.Web;
using System.Net.Http;
using DiscoveryPortal.Common;
using Microsoft.Owin;
using VELMELIA.GenUtils;

namespace DiscoveryPortal.Api.Infrastructure
{
    internal static class Extensions
    {
        public static KnownPortalException AsKnownException(this Exception ex)
        {
            return new KnownPortalException(ex.Message, ex);
        }
        public static UnauthorizedPortalException AsUnauthorized(this Exception ex)
        {
            return new UnauthorizedPortalException(ex.Message, ex);
        }
    }
}
