/*
 * Helpers for writing into PST storage: walking or creating a chain of nested folders, deriving a
 * non-clashing custodian name, and opening a PST or OST file with retries while another process
 * holds it. The methods share no state. CreateChildSubfolders consumes the path list it is given,
 * and OpenPst reports expected failures through out strings but rethrows other exceptions.
 */
using Aspose.Email.Storage.Pst;
using Data.Wrangler.API.Common;
using Data.Wrangler.API.DataObjects;
using VELMELIA.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;


namespace Data.Wrangler.API
{
    internal static class PstUtilities
    {
        /// <summary>
        /// Text searched for in an exception message to tell a file-lock failure, which is retried,
        /// from any other failure, which is rethrown.
        /// </summary>
        private const string InUseMessage = "because it is being used by another process.";
        private const int MaxRetries = 5;
        /// <summary>
        /// Milliseconds, as Thread.Sleep takes it.
        /// </summary>
        private const int RetryDelay = 500;


        /// <summary>
        /// Descends one entry at a time, reusing or adding each subfolder, and returns the deepest
        /// folder reached; for example ["Inbox","A"] ends at Inbox/A with the list emptied. The
        /// list must hold at least one entry, since index 0 is read before any check.
        /// </summary>
        public static FolderInfo CreateChildSubfolders(FolderInfo root, IList<string> fullFolderPathEntries, IList<ErrorData> errors, IList<string> warnings)
        {
            FolderInfo currentFolderInfo = root;
            do
            {
                var folderName = fullFolderPathEntries[0];
                if (string.IsNullOrWhiteSpace(folderName))
                {
                    Log.Warning("PstUtilities.CreateChildSubfolders(). Subfolder name was empty. Using '<empty>'.");
                    warnings.Add("PstUtilities.CreateChildSubfolders(). Subfolder name was empty. Using '<empty>'.");
                    // A folder is still created for a blank name, so the path keeps its depth.
                    folderName = "<empty>";
                }

                try
                {
                    currentFolderInfo = currentFolderInfo.GetSubFolder(folderName) ??
                                        currentFolderInfo.AddSubFolder(folderName);
                    // Removed only after success, so on failure the failed entry and those after
                    // it stay in the caller's list.
                    fullFolderPathEntries.RemoveAt(0);
                }
                catch (Exception ex)
                {
                    var description = "PstUtilities.CreateChildSubfolders(). Exception thrown while trying to create subfolder '" + folderName + "'. ";
                    errors.Add(new ErrorData(){Description = description, Exception = ex});
                    Log.Error(description + ex.ToLogMessage(10));
                    //Not fatal. Subsequent items will go in the last subfolder that was created successfully.
                    return currentFolderInfo;
                }
            }
            while (fullFolderPathEntries.Any());

            return currentFolderInfo;
        }

        /// <summary>
        /// An existing name clashes when it starts with custodian, case ignored, and the suffix
        /// counter carries across all existing names. Example: "Smith" against ["smith","Smith_2"]
        /// gives Smith_2 then Smith_3, returned with isDuped true.
        /// </summary>
        public static string GetDeduplicatedFileName(string custodian, IList<string> existingCustodians, out bool isDuped)
        {
            isDuped = false;
            if (!existingCustodians.Any())
            {
                return custodian;
            }

            var count = 2;
            var dedupedName = custodian;
            foreach (var existingCustodian in existingCustodians)
            {
                // A shorter existing name is compared whole against the longer custodian and
                // cannot match; taking the minimum keeps Substring in range.
                var length = Math.Min(custodian.Length, existingCustodian.Length);
                if (existingCustodian.Substring(0, length).Equals(custodian, StringComparison.OrdinalIgnoreCase))
                {
                    isDuped = true;
                    do
                    {
                        dedupedName = $"{custodian}_{count}";
                        count++;
                    }
                    while (dedupedName.Equals(existingCustodian, StringComparison.OrdinalIgnoreCase));
                }
            }

            return dedupedName;
        }

        public static PersonalStorage OpenPst(string pstFilePath, out string errorMessage, out string warningMessage)
        {
            var attempt = 1;
            PersonalStorage pst = null;
            do
            {
                // Reset on every attempt, so a success after a retried lock returns both empty.
                errorMessage = string.Empty;
                warningMessage = string.Empty;

                if (!ApiUtilities.FileExists(pstFilePath))
                {
                    errorMessage = $"PstUtilities.OpenPst(). '{pstFilePath}' - file does not exist.";
                    Log.Error(errorMessage);
                    return pst;
                }


                var extension = Path.GetExtension(pstFilePath).ToLowerInvariant();
                if (extension != ".pst" && extension != ".ost")
                {
                    errorMessage = $"PstUtilities.OpenPst(). '{pstFilePath}' - invalid extension.";
                    Log.Error(errorMessage);
                    return pst;
                }

                try
                {
                    pst = PersonalStorage.FromFile(pstFilePath);
                    // Pushes attempt past MaxRetries so the loop condition ends the loop.
                    attempt = int.MaxValue; //we're done
                }
                catch (Exception ex)
                {
                    if (!ex.Message.Contains(InUseMessage))
                    {
                        Log.Error("PstUtilities.OpenPst(). Exception thrown trying to open {0} at '{1}'. Exception: {2}", extension.Substring(1).ToUpperInvariant(), pstFilePath, ex.ToLogMessage(10));
                        throw;
                    }

                    // On attempt 5 of 5 the warning drops "Retrying." and the exception is
                    // rethrown below; earlier attempts sleep and loop again.
                    var retryMessage = attempt >= MaxRetries ? string.Empty : " Retrying.";
                    warningMessage = string.Format("PstUtilities.OpenPst(). Failed to open '{0}' on attempt {1} of {2}.{3}", pstFilePath, attempt, MaxRetries, retryMessage);
                    Log.Warning(warningMessage);
                    if (attempt >= MaxRetries)
                    {
                        Log.Error("PstUtilities.OpenPst(). Exception thrown trying to open {0} at '{1}'. Exception: {2}", extension.Substring(1).ToUpperInvariant(), pstFilePath, ex.ToLogMessage(10));
                        throw;
                    }

                    attempt++;
                    Thread.Sleep(RetryDelay);
                }
            }
            while (attempt <= MaxRetries);

            return pst;
        }
    }
}
