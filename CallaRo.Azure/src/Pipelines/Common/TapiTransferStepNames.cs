/*
 * Maps a transfer direction to its pipeline step name: Download gives "Download", and every other
 * direction value gives "Upload".
 */
using CallaRo.Core.Transfer;

namespace CallaRo.Azure.Pipelines.Common
{
    internal static class TapiTransferStepNames
    {
        private const string _DOWNLOAD_STEP_NAME = "Download";
        private const string _UPLOAD_STEP_NAME = "Upload";

        public static string GetStepName(TransferDirection transferDirection)
        {
            return transferDirection == TransferDirection.Download ? _DOWNLOAD_STEP_NAME : _UPLOAD_STEP_NAME;
        }
    }
}
