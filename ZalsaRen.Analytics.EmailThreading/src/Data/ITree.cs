namespace ZalsaRen.Analytics.EmailThreading.Data
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a tree structure
    /// </summary>
    /// <typeparam name="T">Type of objects contained in the tree</typeparam>
    public interface ITree<out T>
    {
        #region Properties

        /// <summary>
        /// Is this node a terminal node (no children)?
        /// </summary>
        bool IsTerminal { get; }

        /// <summary>
        /// Gets the children of this node
        /// </summary>
        IEnumerable<ITree<T>> Children { get; }

        /// <summary>
        /// Gets the value held by this node
        /// </summary>
        T Value { get; }

        #endregion Properties
    }
}
