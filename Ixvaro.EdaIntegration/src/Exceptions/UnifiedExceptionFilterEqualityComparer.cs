namespace Ixvaro.EdaIntegration.Exceptions
{
    using System.Collections.Generic;

    /// <summary>
    /// Compares UnifiedExceptionFilter objects whether they are the same or contain the same filter information.
    /// </summary>
    public class UnifiedExceptionFilterEqualityComparer : IEqualityComparer<UnifiedExceptionFilter>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type UnifiedExceptionFilter to compare.</param>
        /// <param name="y">The second object of type UnifiedExceptionFilter to compare.</param>
        /// <returns>
        /// true if the specified objects are equal; otherwise, false.
        /// </returns>
        public bool Equals(UnifiedExceptionFilter x, UnifiedExceptionFilter y)
        {
            // Types must match and the inner filters must compare equal under
            // ExceptionFilterEqualityComparer.
            ExceptionFilterEqualityComparer exceptionFilterComparer = new ExceptionFilterEqualityComparer(true);

            // Null arguments are handled via null propagation, so two null filters compare on null
            // types and null inner filters. An inner filter that is not an ExceptionFilter is
            // passed on as null.
            return x?.UnifiedExceptionType == y?.UnifiedExceptionType &&
                   exceptionFilterComparer.Equals(x?.ExceptionFilter as ExceptionFilter, y?.ExceptionFilter as ExceptionFilter);
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> for which a hash code is to be returned.</param>
        /// <returns>
        /// A hash code for the specified object.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">The type of <paramref name="obj"/> is a reference type and <paramref name="obj"/> is null.</exception>
        public int GetHashCode(UnifiedExceptionFilter obj)
        {
            // Uses the comparer instance's own hash and ignores obj, so every filter receives the
            // same value and equal filters always share a hash code.
            return base.GetHashCode();
        }
    }
}
