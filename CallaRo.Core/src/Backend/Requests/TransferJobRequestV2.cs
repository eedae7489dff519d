/*
 * Mutable request shape for a transfer job, with source and destination paths, tags, a transfer
 * type string and a job Guid.
 */
using System;
using System.Collections.Generic;

namespace CallaRo.Core.Backend.Requests
{
    internal class TransferJobRequestV2
    {
        public string DestinationPath { get; set; }

        public string SourcePath { get; set; }

        /// <summary>
        /// No default value is set, so Tags stays null unless a caller assigns it.
        /// </summary>
        public Dictionary<string, string> Tags { get; set; }

        public string TransferType { get; set; }

        public Guid TransferJobID { get; set; }
    }
}
