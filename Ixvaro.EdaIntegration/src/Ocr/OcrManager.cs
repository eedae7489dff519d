/*
 * Entry point for reading and changing a case's OCR configuration. Engine objects are built fresh
 * from the case properties on each request, so each one is a snapshot. Engine changes reach the
 * case only through SetActiveOcrEngine, which writes that engine's settings and switches the case
 * to it. General OCR settings live in one OcrProperties snapshot taken at construction, and
 * UpdateProperties writes them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EdaIntegrationContract.OCR;
using EdaIntegrationContract.OCR.Abbyy;
using EdaIntegrationContract.OCR.Expervision;
using EdaIntegrationContract.OCR.Vintasoft;
using IXVARO.Eda.Config;
using IXVARO.Eda.Models;
using IXVARO.Eda.Util;

namespace Ixvaro.EdaIntegration.Ocr
{
    public class OcrManager : IOcrManager
    {
        private readonly IEdaCase EdaCase;

        internal OcrManager(IEdaCase edaCase)
        {
            EdaCase = edaCase;
            // The values are copied once here; edits made to Properties stay on this snapshot
            // until UpdateProperties is called.
            Properties = new OcrProperties(EdaCase.Properties);
        }

        public IOcrEngine ActiveOcrEngine
        {
            get
            {
                // FromIxvaroOcrEngineType maps any unrecognised id to Expervision, so the default
                // branch below cannot be reached through this mapping.
                OcrEngineType engineType = FromIxvaroOcrEngineType(EdaCase.Properties.OcrEngineId);
                switch (engineType)
                {
                    case OcrEngineType.Abbyy:
                        return GetOcrEngine<IAbbyyOcrEngine>();
                    case OcrEngineType.Expervision:
                        return GetOcrEngine<IExpervisionOcrEngine>();
                    case OcrEngineType.Vintasoft:
                        return GetOcrEngine<IVintasoftOcrEngine>();
                    default:

                        throw new InvalidOcrEngineException($"No OCR engine exists with the type of {engineType}");
                }   
            }
        }


        public IOcrProperties Properties { get; private set; }

        /// <summary>
        /// T must be exactly one of the three engine interfaces; any other IOcrEngine type falls to
        /// the default branch and throws. The returned engine carries stored settings only if it is
        /// the case's active engine.
        /// </summary>
        public T GetOcrEngine<T>() where T : class, IOcrEngine
        {
            var engineType = typeof(T);
            switch (engineType)
            {
                case Type t when t == typeof(IAbbyyOcrEngine):
                    return new AbbyyOcrEngine(EdaCase.Properties) as T;
                case Type t when t == typeof(IVintasoftOcrEngine):
                    return new VintasoftOcrEngine(EdaCase.Properties) as T;
                case Type t when t == typeof(IExpervisionOcrEngine):
                    return new ExpervisionOcrEngine(EdaCase.Properties) as T;
                default:
                    throw new InvalidOcrEngineException($"No OCR engine exists with the type of {engineType}");
            }

        }

        public List<string> GetValidOcrFileTypes()
        {
            // Each entry of the configured list of valid types is converted to its string form.
            return Dps.ValidOcrFileTypes.ToList().ConvertAll<string>(i => i.ToString());
        }

        public void SetActiveOcrEngine(IOcrEngine ocrEngine)
        {
            // Engine types are checked by enum name, for example Abbyy, against the case's list of
            // permitted engine names.
            var ocrvalid = EdaCase.Properties.ValidOcrEngines;
            var engineType = ocrEngine.EngineType;
            if (!ocrvalid.Contains(engineType.ToString()))
            {
                throw new InvalidOcrEngineException($"OCR engine of type [{ocrEngine.EngineType}] is not valid for this system.");
            }

            engineType = ocrEngine.EngineType;
            // The casts need the concrete classes that GetOcrEngine and ActiveOcrEngine return;
            // any other IOcrEngine implementation of a listed type throws InvalidCastException.
            switch (engineType)
            {
                case OcrEngineType.Abbyy:
                    ((AbbyyOcrEngine)ocrEngine).SaveEngineProperties(EdaCase.Properties);
                    break;
                case OcrEngineType.Expervision:
                    ((ExpervisionOcrEngine)ocrEngine).SaveEngineProperties(EdaCase.Properties);
                    break;
                case OcrEngineType.Vintasoft:
                    ((VintasoftOcrEngine)ocrEngine).SaveEngineProperties(EdaCase.Properties);
                    break;
            }
        }

        /// <summary>
        /// Call this after changing Properties; until then the changes exist only on the snapshot.
        /// </summary>
        public void UpdateProperties()
        {
            ((OcrProperties)Properties).CopyTo(EdaCase.Properties);
        }

        private OcrEngineType FromIxvaroOcrEngineType(IXVARO.Eda.Config.EdaOcrConfiguration.OcrEngines engineType)
        {
            switch (engineType)
            {
                case IXVARO.Eda.Config.EdaOcrConfiguration.OcrEngines.Abbyy:
                    return OcrEngineType.Abbyy;
                case IXVARO.Eda.Config.EdaOcrConfiguration.OcrEngines.Expervision:
                    return OcrEngineType.Expervision;
                case IXVARO.Eda.Config.EdaOcrConfiguration.OcrEngines.Vintasoft:
                    return OcrEngineType.Vintasoft;
                // Any other stored id falls back to Expervision.
                default:
                    return OcrEngineType.Expervision;
            }
        }
    }
}
