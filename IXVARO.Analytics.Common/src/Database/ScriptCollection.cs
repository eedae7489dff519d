namespace IXVARO.Analytics.Common.Database
{
    using System.Collections.Generic;
    using System.Linq;
    using IXVARO.Analytics.Common.ResourceManagement;

    /// <summary>
    /// Stores a collection of SQL scripts.
    /// </summary>
    public class ScriptCollection : IEnumerable<SqlScript>
    {
        /// <summary>
        /// Held as a lazy chain of Concat calls, so registered sequences are evaluated again on
        /// every enumeration and any projections run again each time.
        /// </summary>
        private IEnumerable<SqlScript> _scripts;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptCollection"/> class.
        /// </summary>
        public ScriptCollection()
        {
            this._scripts = Enumerable.Empty<SqlScript>();
        }

        /// <summary>
        /// Registers a collection of Sql scripts in the resolver.
        /// </summary>
        /// <param name="scripts">The scripts to register.</param>
        public virtual void Register(IEnumerable<SqlScript> scripts)
        {
            // Scripts keep their registration order; duplicates are not removed.
            this._scripts = this._scripts.Concat(scripts);
        }

        /// <summary>
        /// Registers a collection of resources containing sql scripts.
        /// </summary>
        /// <param name="resources">The resources referencing the scripts.</param>
        public void Register(IEnumerable<IResourceDescriptor> resources)
        {
            // Resource text is read lazily, during enumeration rather than at registration.
            this.Register(resources.Select(x => new SqlScript(x.Name, x.GetString())));
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        public IEnumerator<SqlScript> GetEnumerator()
        {
            return this._scripts.GetEnumerator();
        }

         /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
