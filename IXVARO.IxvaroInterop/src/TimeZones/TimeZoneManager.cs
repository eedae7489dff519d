using System;
using IXVARO.IxvaroInterop.Repositories;

namespace IXVARO.IxvaroInterop.TimeZones
{
    /// <summary>
    /// Lookups are handled by static TimeZoneRepository methods, so the repository instance stored
    /// here is not used by these members.
    /// </summary>
    public class TimeZoneManager
    {
        private readonly ITimeZoneRepository _repository;
          
        internal TimeZoneManager(ITimeZoneRepository repository)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }

            _repository = repository;
        }


        /// <summary>
        /// Returns the IXVARO time zone id that represents the .NET TimeZoneInfo object passed in.
        /// </summary>
        /// <param name="timeZoneInfo"></param>
        /// <returns>
        /// The IXVARO Time Zone value as an Int.
        /// </returns>
        internal static int GetTimeZoneIdForInfo(TimeZoneInfo timeZoneInfo)
        {
            // Maps a .NET zone to the numeric ID used in the case database.
            return TimeZoneRepository.GetTimeZoneIdForInfo(timeZoneInfo);
        }


        /// <summary>
        /// Returns a .NET TimeZoneInfo object that corresponds to the Zone ID specified.
        /// </summary>
        /// <param name="timeZoneId"></param>
        internal static TimeZoneInfo GetTimeZoneInfoForId(int timeZoneId)
        {
            return TimeZoneRepository.GetTimeZoneInfoForId(timeZoneId);
        }
    }
}
