/*
 * Pairs a SearchFilter with a last-updated time and disposes the filter through the standard
 * dispose pattern.
 */
using System;
using dtSearch.Engine;

namespace IXVARO.Eda.Searches
{
    public class AdHocSearchFilter : IDisposable
    {
        public DateTime LastUpdated { get; internal set; }
        public SearchFilter SearchFilters { get; internal set; }
        

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false, so the filter is disposed only through an explicit Dispose
        /// call.
        /// </summary>
        ~AdHocSearchFilter()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && SearchFilters != null)
            {
                SearchFilters.Dispose();
            }
        }
    }
}
