using IXVARO.Eda.Data;
using IXVARO.EdaData;
using IXVARO.Eda.Models.Management;

namespace IXVARO.Eda.Models.Jobs
{
    /// <summary>
    /// Guards job queuing: callers run it before queuing an activity so that work which would
    /// conflict is rejected with a localized error.
    /// </summary>
    interface IJobValidator
    {
        /// <summary>
        /// Checks whether the specified activity is allowed to be queued for creation, or if it potentially
        /// would cause conflicts.
        /// 
        /// Throws IxvaroApplicationException with localized message if the activity is considered not valid
        /// for queuing at the moment.
        /// </summary>
        /// <param name="activity">Activity to check</param>
        /// <param name="parameter">Possible optional parameter, only required for certain activities</param>
        void ValidateForCreation(Activities activity, int? parameter);
    }
}
