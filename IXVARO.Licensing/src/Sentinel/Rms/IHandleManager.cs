/*
 * Contract for tracking Guid handles per feature name: add, remove, test, clear, and read them
 * back per feature, all together, or the first one.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections;

namespace IXVARO.Licensing.Sentinel.Rms
{
    internal interface IHandleManager
    {
        /// <summary>
        /// A feature name can map to several handles, since GetFeatureHandles returns a Guid array
        /// per name.
        /// </summary>
        void Add(string featureName, Guid handle);

        void Clear();

        bool Contains(string featureName, Guid handle);

        IDictionary<string, Guid[]> GetFeatureHandles();

        Guid GetFirst(string featureName);

        IEnumerable<Guid> GetHandles();

        void Remove(string featureName, Guid handle);
    }
}
