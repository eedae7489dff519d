using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Exceptions;

namespace Relativity.TransferApi.Core.Utility
{
    /// <summary>
    /// Counts failures by exception runtime type and answers which type, and which TapiException
    /// category, happens most often. Exceptions are keys in a concurrent dictionary whose comparer
    /// treats all instances of one type as equal. Each TryAdd bumps that type's count, and the
    /// first instance of a type stays as the stored key. The capacity limits how many distinct
    /// types can be held, not how many failures.
    /// </summary>
    internal sealed class TransferFailuresRepository : ITransferFailureRepository, IMostFrequentTransferFailureRepository, IFailureCategoryRepository
    {
        private const int _DEFAULT_CAPACITY = 10000;

        private readonly ConcurrentDictionary<Exception, int> _failures;
        private readonly int _capacity;

        public TransferFailuresRepository(int capacity = _DEFAULT_CAPACITY)
        {
            _capacity = capacity;
            _failures = new ConcurrentDictionary<Exception, int>(new TypeEqualComparer());
        }

        public bool TryAdd(Exception exception)
        {
            // Once the number of distinct types reaches capacity, every add is refused. This
            // includes an exception of a type that is already counted, so its count stops growing.
            if (exception == null || IsFull)
            {
                return false;
            }
        
            _failures.AddOrUpdate(exception, 1, (key, oldValue) => oldValue + 1);
            return true;
        }

        /// <summary>
        /// An empty repository gives the default pair, whose Key is null. Ties go to whichever
        /// entry the dictionary lists first.
        /// </summary>
        public Exception MostFrequentException =>
            _failures.OrderByDescending(x => x.Value).FirstOrDefault().Key;

        /// <summary>
        /// Counts are summed per category across TapiException types. For example, type A (Network)
        /// ×3, type B (Network) ×2 and type C (Transient) ×4 give Network with 5. Empty gives null.
        /// If failures exist but none is a TapiException, the result is default(FailureCategory),
        /// not null.
        /// </summary>
        public FailureCategory? FailureCategory =>
            _failures.Count == 0
                ? (FailureCategory?) null
                : _failures.Where(x => x.Key is TapiException)
                    .Select(ToFailureCategory)
                    .GroupBy(x => x.FailureCategory)
                    .Select(ToFailureCount)
                    .OrderByDescending(x => x.FailureCount)
                    .FirstOrDefault().FailureCategory;

        private static (FailureCategory FailureCategory, int FailureCount) ToFailureCount(IGrouping<FailureCategory, (FailureCategory FailureCategory, int FailureCount)> failureCategoryGroup) =>
            (failureCategoryGroup.Key, failureCategoryGroup.Sum(y => y.FailureCount));

        /// <summary>
        /// The category comes from the stored key. That is the first instance of its type, so a
        /// later instance of the same type with another category is counted under the first one's
        /// category.
        /// </summary>
        private static (FailureCategory FailureCategory, int FailureCount) ToFailureCategory(KeyValuePair<Exception, int> x) =>
            (((TapiException) x.Key).FailureCategory, x.Value);

        private bool IsFull => _failures.Count >= _capacity;
        
        /// <summary>
        /// Null is never equal to anything. GetHashCode would throw on null, but TryAdd never
        /// passes one in.
        /// </summary>
        private class TypeEqualComparer : IEqualityComparer<Exception>
        {
            public bool Equals(Exception x, Exception y)
            {
                return x != null && y != null && x.GetType() == y.GetType();
            }

            public int GetHashCode(Exception obj)
            {
                return obj.GetType().GetHashCode();
            }
        }
    }
}
