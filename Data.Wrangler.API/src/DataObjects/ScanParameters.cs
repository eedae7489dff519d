/*
 * Groups the mutable state of one scan: the launched process and its argument string, start time,
 * progress status and repair choice.
 */
using System;
using System.Diagnostics;
using Data.Wrangler.API.Enums;

namespace Data.Wrangler.API.DataObjects
{
    internal class ScanParameters
    {
        public bool EventHandled { get; set; }

        public string ScanParamString { get; set; }

        public Process ScanPstProcess { get; set; }

        public DateTime StartTime { get; set; }

        public ScanStatus Status { get; set; }

        public bool WithRepair { get; set; }
    }
}
