namespace ZalsaRen.Analytics.EmailThreading.Data
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A singly linked list that can be extended at its head in O(1) time
    /// </summary>
    /// <typeparam name="T">Type of elements in the list</typeparam>
    public class OrderedPair<T>
    {
        #region Members

        /// <summary>
        /// Only the head is readonly; the tail stays writable so CreateList can append to the node
        /// it has just built.
        /// </summary>
        private readonly T _head;
        private OrderedPair<T> _tail;

        #endregion Members

        #region Properties

        /// <summary>
        /// Accesses the contents of the head of this list
        /// </summary>
        /// <exception cref="NotSupportedException">Thrown if the pair is empty</exception>
        public virtual T Head
        {
            get { return _head; }
        }

        /// <summary>
        /// Accesses the pair at the end of this list
        /// </summary>
        /// <returns></returns>
        public virtual OrderedPair<T> Tail
        {
            get { return _tail; }
        }

        /// <summary>
        /// Does this isntance have a head?
        /// </summary>
        public virtual bool IsEmpty
        {
            // Every non-sentinel pair holds a head; only EmptyOrderedPair reports true.
            get { return false; }
        }

        /// <summary>
        /// Gets a new empty pair
        /// </summary>
        public static OrderedPair<T> Empty
        {
            // Each call returns a new sentinel, so test IsEmpty rather than comparing references
            // with Empty.
            get { return new EmptyOrderedPair(); }
        }

        #endregion Properties

        #region Constructors and Destructors

        /// <summary>
        /// Constructs a new empty pair instance
        /// </summary>
        protected OrderedPair()
        {
        }

        /// <summary>
        /// Constructs a new pair instance with the specified data, linked to the tail
        /// </summary>
        /// <param name="hd"></param>
        /// <param name="tl"></param>
        protected OrderedPair(T hd, OrderedPair<T> tl)
        {
            _head = hd;
            _tail = tl;
        }
        #endregion Constructors and Destructors

        #region Static methods

        /// <summary>
        /// Constructs a list containing the elements of the specified enumerable, in order
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static OrderedPair<T> FromEnumerable(IEnumerable<T> data)
        {
            // A null source gives null, not Empty. Lists built from a sequence end in a null tail
            // rather than the sentinel, and an empty sequence also gives null.
            if (data == null)
                return null;

            return CreateList(data.GetEnumerator());
        }

        /// <summary>
        /// Adds an element to the head of the list
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public OrderedPair<T> Cons(T val)
        {
            // The new node shares this list as its tail without copying it. That keeps the call
            // O(1) and leaves the original list unchanged.
            return new OrderedPair<T>(val, this);
        }

        private static OrderedPair<T> CreateList(IEnumerator<T> data)
        {
            if (data == null)
                return null;

            OrderedPair<T> current = null;
            OrderedPair<T> h = null;

            while (data.MoveNext())
            {
                if (current == null)
                {
                    current = new OrderedPair<T>(data.Current, null);
                    h = current;
                }
                else
                {
                    // Appending to the newest node keeps source order in a single forward pass.
                    // Only nodes created in this call are changed, so no shared list is altered.
                    current._tail = new OrderedPair<T>(data.Current, null);
                    current = current.Tail;
                }
            }
            return h;
        }
        #endregion Static methods

        /// <summary>
        /// Sentinel for the empty list. Head and Tail always throw, so callers check IsEmpty before
        /// reading either.
        /// </summary>
        private class EmptyOrderedPair : OrderedPair<T>
        {
            #region Public

            #region Properties

            /// <summary>
            /// Accesses the contents of the head of this list
            /// </summary>
            /// <exception cref="NotSupportedException">Always</exception>
            public override T Head
            {
                get { throw new NotSupportedException("OrderedPair is empty"); }
            }

            /// <summary>
            /// Accesses the pair at the end of this list
            /// </summary>
            /// <returns></returns>
            /// <exception cref="NotSupportedException">Always</exception>
            public override OrderedPair<T> Tail
            {
                get { throw new NotSupportedException("OrderedPair is empty"); }
            }

            /// <summary>
            /// Does this isntance have a head?
            /// </summary>
            public override bool IsEmpty
            {
                get { return true; }
            }

            #endregion Properties

            /// <summary>
            /// Constructs an empty pair
            /// </summary>
            public EmptyOrderedPair()
            {
            }

            #endregion Public
        }
    }
}
