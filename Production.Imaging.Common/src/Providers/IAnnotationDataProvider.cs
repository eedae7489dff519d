using System;
using System.Collections.Generic;

namespace Production.Imaging.Common.Providers
{
    /// <summary>
    /// Supplies redaction reasons and annotation data per image.
    /// </summary>
    public interface IAnnotationDataProvider
    {
        IDictionary<Guid, string> QueryRedactionReasons();

        /// <summary>
        /// Queries data for a give Image
        /// </summary>
        /// <param name="imageId">Image source id</param>
        /// <param name="userData">User data</param>
        /// <returns>Annotation data</returns>
        IEnumerable<string> Query(Guid imageId, object userData);

    }
}
