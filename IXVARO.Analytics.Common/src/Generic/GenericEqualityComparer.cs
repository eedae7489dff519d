using System;
using System.Collections.Generic;

namespace IXVARO.Analytics.Common.Generic
{
    /// <summary>
    /// An implementation of an equality comparer that allows functions
    /// to be registed that are used in the implementation of the various Equals
    /// and GetHashCode methods. Also provides an implementation that falls back
    /// to calls to Equals and GetHashCode methods of the underlying type.
    /// </summary>
    /// <typeparam name="T">The type to be compared</typeparam>
    public class GenericEqualityComparer<T> : EqualityComparer<T>
    {
        /// <summary>
        /// A function to be invoked when the IEqualityComparer performs a comparison
        ///</summary>
        private readonly Func<T, T, bool> _equalsFunction;

        /// <summary>
        /// A function to be invoked when the IEqualityComparer computes an has code
        /// </summary>
        private readonly Func<T, int> _hashCodeFunction;

        /// <summary>
        /// Constructs a new instance with only a hash code function defined
        /// </summary>
        /// <param name="hashCodeFunction">The hash code function to be registered</param>
        public GenericEqualityComparer(Func<T, int> hashCodeFunction)
            : this(null, hashCodeFunction)
        {
        }

        /// <summary>
        /// Constructs a new instance with only an equality function defined
        /// </summary>
        /// <param name="equalsFunction">The equality function to be registered</param>
        public GenericEqualityComparer(Func<T, T, bool> equalsFunction)
            : this(equalsFunction, null)
        {
        }

        /// <summary>
        /// Constructs a new instance with both the equality and hashcode function registered
        /// </summary>
        /// <param name="equalsFunction">The equality function to be registered</param>
        /// <param name="hashCodeFunction">The hash code function to be registered</param>
        public GenericEqualityComparer(Func<T, T, bool> equalsFunction, Func<T, int> hashCodeFunction)
        {
            _equalsFunction = equalsFunction;
            _hashCodeFunction = hashCodeFunction;
        }

        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <returns>
        /// true if the specified objects are equal; otherwise, false.
        /// </returns>
        /// <param name="x">The first object of type <typeparamref name="T"/> to compare.</param><param name="y">The second object of type <typeparamref name="T"/> to compare.</param>
        public override bool Equals(T x, T y)
        {
            // Each function falls back on its own, so a comparer given only a hash function still
            // uses T.Equals for equality. Consistency between the two is up to the caller.
            if(_equalsFunction != null) return _equalsFunction(x, y);
            // A null x throws NullReferenceException here, and so does a null obj in GetHashCode
            // below.
            return x.Equals(y);
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <returns>
        /// A hash code for the specified object.
        /// </returns>
        /// <param name="obj">The <see cref="T:System.Object"/> for which a hash code is to be returned.</param><exception cref="T:System.ArgumentNullException">The type of <paramref name="obj"/> is a reference type and <paramref name="obj"/> is null.</exception>
        public override int GetHashCode(T obj)
        {
            return _hashCodeFunction != null ? _hashCodeFunction(obj) : obj.GetHashCode();
        }
    }
}
