/*
 * Turns an authentication response into an EmsAuthToken. The stat value must equal "ok", ignoring
 * case, or UnauthorizedAccessException is thrown. After that, sessionId becomes the token id, and
 * the entId and X-RE-Persist values are stored in a dictionary under those same names.
 */
namespace IXVARO.Licensing.Sentinel.Ems.Parsers.AuthToken
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    internal class EmsTokenParser : IEmsTokenParser
    {
        private static readonly string IdKey = "sessionId";
        private static readonly string AttributesKey = "entId";
        private static readonly string PersistKey = "X-RE-Persist";
        private static readonly string ResultKey = "stat";
        private static readonly string SuccessValue = "ok";

        public EmsAuthToken Parse(XDocument document)
        {
            if (!IsValid(document))
            {
                throw new UnauthorizedAccessException();
            }

            var id = document.GetFirstChildValue(IdKey);
            var entId = document.GetFirstChildValue(AttributesKey);
            var persist = document.GetFirstChildValue(PersistKey);
            return new EmsAuthToken(id, new Dictionary<string, object> { { AttributesKey, entId }, { PersistKey, persist } });
        }

        private bool IsValid(XDocument document)
        {
            var resultValue = document.GetFirstChildValue(ResultKey);
            // A null stat value counts as a failed login rather than causing an exception.
            return resultValue != null && resultValue.Equals(SuccessValue, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
