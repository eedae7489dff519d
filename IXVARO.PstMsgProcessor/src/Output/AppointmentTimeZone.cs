/*
 * Holds a time zone name and its list of rules, both set once by the constructor.
 */
using System.Collections.Generic;

namespace IXVARO.PstMsgProcessor.Output {
    public class AppointmentTimeZone {
        public AppointmentTimeZone( string name, List<AppointmentTimeZoneRule> rules ) {
            Name = name;
            Rules = rules;
        }

        public string Name { get; }

        public List<AppointmentTimeZoneRule> Rules { get; }
    }
}
