/*
 * Wraps Domino COM calls on views, documents and databases so that common failures give a fallback
 * value instead of an exception. IsFolderSafe and SelectionFormulaSafe guard view properties.
 * Locator and GetItemText turn document lookups into strings that are empty on failure.
 * GetViewNames builds a text line per view from the guarded selection formula.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Domino;
using VELMELIA.Logging;

namespace IXVARO.Dps.Mail.Notes
{
    internal static class DominoExtensions
    {
        private const string SystemViewNamePrefix = "($";
        private const string ViewAccessErrorPrefix = "Notes error: Cannot write or create file (file or disk is read-only)";
        /// <summary>
        /// Only the read-only file error and messages mentioning disk quota count as "not a
        /// folder"; any other COM error is logged and then rethrown to the caller.
        /// </summary>
        public static bool IsFolderSafe(this IView v)
        {
            try
            {
                return v.IsFolder;
            }
            catch (COMException e)
            {
                Log.Warning("[IsFolderSafe] Error checking IsFolder: " + e);
                if (e.Message.StartsWith(ViewAccessErrorPrefix))
                    return false;
                else if (e.Message.Contains("disk quota"))
                    return false;
                else
                    throw;
            }
        }
        public static string SelectionFormulaSafe(this IView v)
        {
            try
            {
                // A view with a null or empty name yields an empty formula without reading
                // SelectionFormula; any exception is also swallowed into an empty string.
                return string.IsNullOrEmpty(v.Name) ? "" : v.SelectionFormula;
            }
            catch
            {
                return "";
            }
        }

        public static bool IsSystemView(this IView v)
        {
            return !string.IsNullOrEmpty(v.Name) && v.Name.StartsWith(SystemViewNamePrefix);
        }

        /// <summary>
        /// Prefers the universal ID and falls back to the Notes URL only when the ID is null or
        /// empty; an exception from either read gives an empty string.
        /// </summary>
        public static string Locator(this IDocument document)
        {
            try
            {
                var loc = document.UniversalID ?? string.Empty;
                if (loc.Length == 0)
                    loc = document.NotesURL ?? string.Empty;
                return loc;
            }
            catch
            {
                return "";
            }
        }

        public static string GetItemText(this IDocument doc, string field)
        {
            try
            {
                NotesItem i = doc.GetFirstItem(field);
                // A missing item and an item whose text is null both give an empty string.
                return i != null ? i.Text ?? string.Empty : string.Empty;
            }
            catch
            {
                return "";
            }
        }
        public static IEnumerable<string> GetViewNames(this IDatabase db)
        {
            List<string> result = new List<string>();
            foreach (dynamic v in db.Views)
            {
                NotesView view = v as NotesView;
                result.Add(string.Format("Name: {0}, Forumla: {1}", view.Name, view.SelectionFormulaSafe()));
            }
            return result;
        }
    }
}
