/*
 * Maps an exception to a FailureCategory. Null gives no category. A TapiException reports the
 * category it already carries. Other exceptions are sorted by type: argument errors count as
 * client-side, web, socket and network-information errors count as network, and everything else
 * counts as transient.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Exceptions;

namespace Relativity.TransferApi.Core.Utility
{
    internal class TransferFailureClassifier : IFailureClassifier
    {
        public FailureCategory? GetFailureCategory(Exception exception)
        {
            switch (exception)
            {
                case null:
                    return null;
                case TapiException tapiException:
                    return tapiException.FailureCategory;
                default:
                    return ClassifyUnadaptedException(exception);
            }
        }

        private static FailureCategory ClassifyUnadaptedException(Exception exception)
        {
            switch (exception)
            {
                // Type patterns also match subclasses, so ArgumentNullException and
                // ArgumentOutOfRangeException land here too.
                case ArgumentException _:
                    return FailureCategory.ClientSideFailure;
                
                // This case gives the same result as the default case below.
                case NullReferenceException _:
                    return FailureCategory.TransientFailure;
                
                case WebException _:
                    return FailureCategory.NetworkFailure;
                
                case System.Net.Sockets.SocketException _:
                    return FailureCategory.NetworkFailure;
                
                case NetworkInformationException _:
                    return FailureCategory.NetworkFailure;
                
                default:
                    return FailureCategory.TransientFailure;
            }
        }
    }
}
