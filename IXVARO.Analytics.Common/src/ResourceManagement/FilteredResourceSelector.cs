/*
 * Wraps an already filtered descriptor sequence so that filter results are themselves selectors
 * and can be chained.
 */
using System.Collections;
using System.Collections.Generic;

namespace IXVARO.Analytics.Common.ResourceManagement
{
    internal class FilteredResourceSelector : IResourceSelector
    {
        private readonly IEnumerable<IResourceDescriptor> _matches;

        public FilteredResourceSelector(IEnumerable<IResourceDescriptor> matches)
        {
            _matches = matches;
        }

        public IEnumerator<IResourceDescriptor> GetEnumerator()
        {
            // When given a lazy query such as those built in Resources, the filter runs again on
            // each enumeration.
            return _matches.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
