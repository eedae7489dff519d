/*
 * Two filter values are equal when both are null or their Ids match, ignoring description and
 * count; the hash is the Id itself, so equal values hash alike.
 */
using System.Collections.Generic;

using EdaIntegrationContract.Exceptions;

namespace Ixvaro.EdaIntegration.Exceptions {
    public class ExceptionFilterValueEqualityComparer : IEqualityComparer<IExceptionFilterValue> {
        public bool Equals(IExceptionFilterValue x, IExceptionFilterValue y) {
            if (x == null && y == null) {
                return true;
            }

            if (x == null || y == null) {
                return false;
            }

            return x.Id == y.Id;
        }

        /// <summary>
        /// obj must not be null, since its Id is read directly.
        /// </summary>
        public int GetHashCode(IExceptionFilterValue obj) {
            return obj.Id;
        }
    }
}
