using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Analytics.Common.Monads
{
    /// <summary>
    /// A static class providing utility methods for working with Maybes. Several of the LINQ method equivalents
    /// are included here since they can be convenient at times.
    /// </summary>
    public static class Maybe
    {
        /// <summary>
        /// Creates an instance of None with the specified type parameters. Although an instance
        /// of None has no value, there is an implied type parameter with it.
        /// </summary>
        /// <typeparam name="T">The type of the value that this Maybe instance is a placeholder for</typeparam>
        /// <returns>The requested Maybe instance</returns>
        public static Maybe<T> None<T>()
        {
            // The None and Some cases are structs, but returning them through the Maybe<T>
            // interface boxes them.
            return new _None<T>();
        }

        /// <summary>
        /// Creates an instance of Some with the value of the specified nullable.
        /// </summary>
        /// <typeparam name="T">The underlying value type</typeparam>
        /// <param name="value">A nullable that must have a value.</param>
        /// <returns>The requested Maybe instance</returns>
        public static Maybe<T> Some<T>(T? value) where T : struct
        {
            if(!value.HasValue)
                throw new ArgumentException("Arguments to the Some factory method must have a value.", "value");
            return new _Some<T>(value.Value);
        }

        /// <summary>
        /// Creates an instance of Some with the specified value.
        /// </summary>
        /// <typeparam name="T">The type of the specified value</typeparam>
        /// <param name="value">A value that was returned by a previous function. Since we know that it has
        /// value, we may safely requires this value as an argument.</param>
        /// <returns>The requested Maybe instance</returns>
        public static Maybe<T> Some<T>(T value)
        {
            // Only reference types and boxed nulls are rejected. A default value type such as 0 is
            // a legal Some.
            if(!typeof(T).IsValueType && value == null)
                throw new ArgumentException("Arguments to the Some factory method must have a value.", "value");
            return new _Some<T>(value);
        }

        /// <summary>
        /// Creates a Some instance if the specified nullable has a value, None otherwise.
        /// </summary>
        /// <typeparam name="T">The underlying value type</typeparam>
        /// <param name="value">The nullable to wrap</param>
        /// <returns>A Some or None Maybe instance</returns>
        public static Maybe<T> Infer<T>(T? value) where T : struct
        {
            // Some(value.Value) resolves to the T overload, so the value is unwrapped before it is
            // stored.
            return !value.HasValue ? None<T>() : Some(value.Value);
        }

        /// <summary>
        /// Creates an instance of Some with the specified value, but with type parameters inferred from the
        /// argument's type.
        /// </summary>
        /// <typeparam name="T">The type of the specified value</typeparam>
        /// <param name="value">A value that was returned by a previous function. If the value is non-null, then
        /// Some is returned wrapping the value. Otherwise, None is returned.</param>
        /// <returns>A Some or None Maybe instance, based on the inferred type of the input</returns>
        public static Maybe<T> Infer<T>(T value)
        {
            // A null reference or an empty nullable becomes None. Any other value type never does, so Infer(0) gives Some(0).
            return (value == null) ? None<T>() : Some(value);
        }

        /// <summary>
        /// The None case is typically less interesting that the Some case, so this method
        /// is provided to make code involving None more readable.
        /// </summary>
        /// <typeparam name="T">The underlying type</typeparam>
        /// <param name="self">The Maybe instance</param>
        /// <returns>true if the passed instance if None</returns>
        public static bool IsNone<T>(this Maybe<T> self)
        {
            return !self.IsSome;
        }

        #region LINQ Inspired methods
        public static Maybe<T> AsMaybe<T>(this T? source) where T : struct
        {
            return Infer(source);
        }

        public static Maybe<T> AsMaybe<T>(this T source)
        {
            return Infer(source);
        }

        /// <summary>
        /// A null nullable result from func becomes None. This lets a step yield no value without a
        /// Maybe return type.
        /// </summary>
        public static Maybe<U> Select<T, U>(this Maybe<T> source, Func<T, U?> func) where U : struct
        {
            if(source.IsNone()) return None<U>();
            var result = func(source.Value);
            if(!result.HasValue) return None<U>();
            return Some(result.Value);
        }

        public static Maybe<U> Select<T, U>(this Maybe<T> source, Func<T, U> func)
        {
            if(source.IsNone()) return None<U>();
            // A null reference result from func becomes None.
            return Infer(func(source.Value));
        }

        /// <summary>
        /// The selector result goes through AsMaybe, so a null intermediate stops the chain with
        /// None before resultSelector is called.
        /// </summary>
        public static Maybe<R> SelectMany<S, V, R>(this Maybe<S> source, Func<S, V> valueSelector, Func<S, V, R?> resultSelector) where R : struct
        {
            if (source.IsNone()) return None<R>();
            var intermediate = valueSelector(source.Value).AsMaybe();
            if (!intermediate.IsSome) return None<R>();
            return Infer(resultSelector(source.Value, intermediate.Value));
        }

        public static Maybe<R> SelectMany<S, V, R>(this Maybe<S> source, Func<S, V> valueSelector, Func<S, V, R> resultSelector)
        {
            if (source.IsNone()) return None<R>();
            var intermediate = valueSelector(source.Value).AsMaybe();
            if (intermediate.IsNone()) return None<R>();
            return Infer(resultSelector(source.Value, intermediate.Value));
        }

        public static Maybe<T> Where<T>(this Maybe<T> source, Func<T, bool> predicate)
        {
            // The predicate runs only on Some, so it is never handed the missing value of a None.
            return (source.IsSome && predicate(source.Value)) ? source : None<T>();
        }
        #endregion

        #region Inner Classes
        /// <summary>
        /// Represents the 'None' case of a Maybe instance. As such, it has no contained value.
        /// This class is implemented as a struct to minimize memory consumption and garbage collector
        /// burden.
        /// </summary>
        /// <typeparam name="T">The type contained within the Maybe wrapper</typeparam>
        private struct _None<T> : Maybe<T>
        {
            /// <summary>
            /// Returns false since no value is available in the None case.
            /// </summary>
            public bool IsSome { get { return false; } }

            /// <summary>
            /// An attempt to retrieve the value in the None case is an error.
            /// </summary>
            public T Value
            {
                // Unlike ValueOrDefault, reading Value on None throws, so callers must check
                // IsSome first.
                get { throw new InvalidOperationException("Cannot retrieve value of None."); }
            }

            /// <summary>
            /// Returns the default value of T since no value is available in the None case.
            /// </summary>
            public T ValueOrDefault
            {
                get { return default(T); }
            }

            /// <summary>
            /// Overrides ToString() of Object to return an appropriate representation of this instance.
            /// </summary>
            /// <returns>A string indicating that there is no value.</returns>
            public override string ToString()
            {
                return "None";
            }

            #region IEnumerable<T> Implementation
            /// <summary>
            /// Retrieves an IEnumerator that contains no elements.
            /// </summary>
            /// <returns>An IEnumerator that has no contained values</returns>
            public IEnumerator<T> GetEnumerator()
            {
                return Enumerable.Empty<T>().GetEnumerator();
            }

            /// <summary>
            /// Retrieves an IEnumerator that contains no elements.
            /// </summary>
            /// <returns>An IEnumerator that has no contained values</returns>
            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
            #endregion
        }

        /// <summary>
        /// Represents the Some case of a Maybe instance. This instance contains a value
        /// that is accessible through the Value property. Since no mutator is provided,
        /// this Maybe instance is guaranteed to be thread-safe, provided that the value 
        /// it contains is immutable or thread-safe as well. This class is implemented as
        /// a struct to minimize the memory and garbage collection burden of using these
        /// monadic types.
        /// </summary>
        /// <typeparam name="T">The type of the contained value.</typeparam>
        private struct _Some<T> : Maybe<T>
        {
            /// <summary>
            /// The actual value being represented by this instance
            /// </summary>
            private readonly T _value;

            /// <summary>
            /// Constructs a new instance with the provided value.
            /// </summary>
            /// <param name="value">An arbitrary instance of T</param>
            public _Some(T value)
            {
                _value = value;
            }

            /// <summary>
            /// True since this instance must contain a value
            /// </summary>
            public bool IsSome { get { return true; } }

            /// <summary>
            /// Retrieves the value contained within this instance
            /// </summary>
            public T Value { get { return _value; } }

            /// <summary>
            /// Retrieves the value contained within this instance
            /// </summary>
            public T ValueOrDefault { get { return _value; } }

            /// <summary>
            /// Overrides ToString() of Object to return an appropriate representation of this instance.
            /// </summary>
            /// <returns>A string containing the contained value with an indicator that it is wrapped
            /// inside a Some instance.</returns>
            public override string ToString()
            {
                // A null reference can only get here through the value-type or struct paths, so
                // this concatenation does not see it in practice.
                return "Some(" + _value + ")";
            }

            #region IEnumerable<T> Implementation
            /// <summary>
            /// Retrieves an IEnumerator containing a single value (this instance's contained value)
            /// </summary>
            /// <returns>An IEnumerator containing a single value (this instance's contained value)</returns>
            public IEnumerator<T> GetEnumerator()
            {
                // Each call returns a fresh enumerator, so several enumerations never share
                // position state.
                return new SomeEnumerator(_value);
            }

            /// <summary>
            /// Retrieves an IEnumerator containing a single value (this instance's contained value)
            /// </summary>
            /// <returns>An IEnumerator containing a single value (this instance's contained value)</returns>
            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Implementation of an IEnumerator that contains a single specified value.
            /// </summary>
            private class SomeEnumerator : IEnumerator<T>
            {
                /// <summary>
                /// Stores the value to be contained. Since this enumerator can only ever contain a single value,
                /// we don't need to worry about any complicated state information.
                /// </summary>
                private readonly T _value;

                /// <summary>
                /// The lifecycle of an enumerator can be simply represented as this byte value.
                /// 0 means beginning, not yet having a value.
                /// 1 means a value is retrievable.
                /// 2 or more means eof/no longer provides value.
                /// </summary>
                private byte _status;

                /// <summary>
                /// Constructs a new instance, which will always return the specified value.
                /// </summary>
                /// <param name="value">The value to be returned from the Current property</param>
                internal SomeEnumerator(T value)
                {
                    _value = value;
                }

                /// <summary>
                /// Dummy method to satisfy the IEnumerator contract. Since there is no external
                /// representation (like a db connection), there is nothing to dispose of.
                /// </summary>
                public void Dispose() { }

                /// <summary>
                /// Advances the state of this enumerator to the next state.
                /// </summary>
                /// <returns>true if the cursor is at a retrievable value, false otherwise.</returns>
                public bool MoveNext()
                {
                    // The states are 0, 1, then 2 and above. The byte could wrap back to 1 after
                    // 256 more MoveNext calls, but normal loops stop at the first false.
                    return ++_status == 1;
                }

                /// <summary>
                /// Resets the state to the beginning of this enumerator. Since because of how GetEnumerator
                /// is implemented, this isn't strictly neccessary, but it does make some LINQ methods that
                /// make multiple passes through the enumerator behave more correctly.
                /// </summary>
                public void Reset()
                {
                    // Returns to the state before the first MoveNext, so enumerating again yields
                    // the value once more.
                    _status = 0;
                }

                /// <summary>
                /// Retrieves the contained value. Since this value never changes over the lifetime of this
                /// instance, this illustrates the difference between using a property for a single field
                /// versus imperative method.
                /// </summary>
                public T Current
                {
                    get
                    {
                        // Current is valid only after exactly one successful MoveNext.
                        switch (_status)
                        {
                            case 0:
                                throw new InvalidOperationException
                                    ("Attempt to get value with cursor before beginning of enumerator.");
                            case 1:
                                return _value;
                            default:
                                throw new InvalidOperationException
                                    ("Attempt to get value with cursor past end of enumerator.");
                        }
                    }
                }

                /// <summary>
                /// Retrieves the contained value.
                /// </summary>
                object IEnumerator.Current
                {
                    get { return Current; }
                }
            }
            #endregion
        }
        #endregion
    }
}
