/*
 * Sets up RMS persistence through the LsPmgmt API by creating a persistence-management context.
 * Two known status codes are tolerated, and any other failure is rethrown. SetPersistence is
 * static, so it needs no instance. It disposes the context and calls LsPmgmtAPI.cleanup on every
 * exit path, including when creation fails.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using VELMELIA.Logging;
using com.fenrotia.lspmgmtinit;

namespace IXVARO.Licensing.Sentinel.Rms
{
    [ExcludeFromCodeCoverage]
    public class RmsPersistence
    {
        private readonly IDictionary<string, string> features =
            new Dictionary<string, string>
            {
                { "b541f272-89fd-4029-b861-537ce6aaf048", "IXVARO_ADMIN" },
                { "8157aeda-fa02-4ca2-b648-c2471d8150ac", "IXVARO_EDIT" },
                { "a0645544-3a51-42be-aef4-0d724f856176", "IXVARO_EPRINT" },
                { "2c16f536-e8b4-4e9f-ac68-607473f7c56e", "IXVARO_EDLOADER" },
                { "146aac27-5832-4b39-acac-2958ec7a90ba", "IXVARO_TIFF" },
                { "f3fa4229-5a14-4b79-82f5-02c03546c2cd", "IXVARO_ENDORSE" },
                { "e9407687-352f-47e6-a2fc-96d728c209c4", "IXVARO_FULLTEXT" },
                { "42d6102c-34ff-4698-90f3-bd42b65a9bad", "IXVARO_OCR_ABBYY" },
                { "dd1bf68d-0e0f-4436-9dd7-bf95149146e1", "IXVARO_OCR" },
                { "ccdbe13e-b141-4b44-a2df-20d309755433", "IXVARO_OCR2" },
                { "89d35b81-ce99-4db3-83e7-82136864a060", "IXVARO_PRINT" },
                { "ccb0e80e-4de6-405d-8763-e2167e8dff84", "IXVARO_SCAN" },
                { "9bf67fe5-b9d4-48c9-a5fe-1407b51345d5", "IXVARO_EDA_USER" },
                { "07ac1f80-7a04-44c3-95bb-057354a26b77", "IXVARO_EDA_AGENT" },
                { "3b8bcb5e-2c67-4855-9ba5-8b10e3b6f7fb", "IXVARO_EDA_WEB_USER" },
                { "bee8e58c-364d-4a3c-a5c7-a269fe97a3fa", "IXVARO_ANALYTICS" },
                { "55d78a94-60b1-46d6-b553-449e65f0de9e", "IXVARO_ALCODER" },
                { "afbade0b-68cc-499e-a993-2681f4de6ff2", "IXVARO_MAINTENANCE" },
                { "16835bf8-bd25-401c-9753-55e6ad09cba0", "IXVARO_TSI" },
                { "b37cad45-dfc5-446c-85cb-f5f286493a3d", "IXVARO_CDPUB" },
                { "fd766509-cf73-42e2-8a57-55a11e168a9a", "IXVARO_ELA" },
                { "fe73c26e-d21c-46f7-ab8d-e7d3d1f62134", "IQ_WEB_REVIEW" },
            };

        public static void SetPersistence()
        {
            Log.Trace("Calling RmsPersistence.SetPersistence().");

            // Declared outside the try so the finally block can reach it, even when create throws
            // after construction succeeded.
            LsPmgmtContext pmgmtCtx = null; 
            try
            {
                // Construction and create both sit inside the try, so an LsPmgmtException from
                // either one is handled below.
                pmgmtCtx = new LsPmgmtContext(1, null);
                pmgmtCtx.create(null);
            }
            catch (LsPmgmtException lsPmgmtEx)
            {
                // The status code decides the outcome. The two codes below are logged and the
                // method returns normally; any other code is rethrown with its original stack.
                int errorCode = lsPmgmtEx.getStatusCode();

                // This code is logged at debug level and swallowed, so the call returns as though
                // it had succeeded.
                if (errorCode == 510007)
                {
                    Log.Debug("RmsPersistence.SetPersistence() called by application not running as administrator. Ignoring.");
                    return;
                }
                // This code is logged at info level and is also swallowed.
                if (errorCode == 510009)
                {
                    Log.Info("Persistence already set.");
                    return;
                }
                throw;
            }
            finally
            {
                // The finally block runs on every path, including the early returns and the
                // rethrow. The null check covers a constructor that threw.
                pmgmtCtx?.Dispose();
                // Cleanup runs after the context is disposed and whether or not a context was ever
                // created.
                LsPmgmtAPI.cleanup();
            }
        }
    }
}
