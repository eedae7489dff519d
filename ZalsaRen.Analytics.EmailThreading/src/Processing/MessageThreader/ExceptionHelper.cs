/*
 * Classifies a SQL exception by the number of its first error only: a deadlock victim counts as
 * recoverable, and anything else does not.
 */
using System.Data.SqlClient;

namespace ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader {
    internal class ExceptionHelper {
        private enum Err
        {
            DeadlockVictim = 1205
        }

        public static bool IsRecoverable(SqlException e) {
            if (e.Errors[0].Number == (int)Err.DeadlockVictim) {
                return true;
            }
            return false;
        }
    }
}
