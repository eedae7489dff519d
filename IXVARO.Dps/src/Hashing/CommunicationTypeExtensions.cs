/*
 * Translates a communication type into the record type used by the hashing library, so both hash
 * providers classify items the same way.
 */
using PriviDor.HashingAPI;
using IXVARO.EdaData.Communication;

namespace IXVARO.Dps.Hashing
{
    public static class CommunicationTypeExtensions
    {
        public static RecordType ToRecordType(this CommunicationType communicationType)
        {
            switch (communicationType)
            {
                case CommunicationType.Email:
                    return RecordType.Email;

                // Appointment items are hashed as Email records, not as Calendar.
                case CommunicationType.AppointmentItem:
                    return RecordType.Email;

                case CommunicationType.Task:
                    return RecordType.Task;

                case CommunicationType.Journal:
                    return RecordType.Journal;

                case CommunicationType.Calendar:
                    return RecordType.Calendar;

                case CommunicationType.Call:
                    return RecordType.Call;

                case CommunicationType.Sms:
                    return RecordType.Sms;

                // Any type without a case here, including values added to the enum later, becomes
                // Unknown.
                default:
                    return RecordType.Unknown;
            }
        }
    }
}
