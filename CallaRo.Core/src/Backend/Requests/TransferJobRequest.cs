/*
 * Abstract base for transfer job requests, adding a destination path, string tags and a cleanup
 * date to what BaseRequest holds.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CallaRo.Core.Backend.Requests
{
    internal abstract record TransferJobRequest : BaseRequest
    {
        public string DestinationFullPath { get; init; }

        /// <summary>
        /// Defaults to an empty dictionary, so Tags is not null unless an initializer sets it to
        /// null.
        /// </summary>
        public Dictionary<string, string> Tags { get; init; } = new Dictionary<string, string>();

        public DateTimeOffset CleanupDate { get; init; }
    }
}
