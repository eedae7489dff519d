/*
 * Holds a run's creation time, which starts at DateTime.MinValue, and a string-keyed map of
 * processed times, which starts empty.
 */
using System;
using System.Collections.Generic;
using Data.Wrangler.API.Interfaces.DataObjects;

namespace Data.Wrangler.API.DataObjects
{
    public class RunData : IRunData
    {
        public RunData()
        {
            CreatedDate = DateTime.MinValue;
            ProcessedFiles = new Dictionary<string, DateTime>();
        }

        public DateTime CreatedDate { get; set; }

        public IDictionary<string, DateTime> ProcessedFiles { get; set; }
    }
}
