namespace IXVARO.Eda.Reports
{
    //Note: this list needs to be updated accordingly with the icon file names found in IXVARO.Eda.AngularApp > src > assets > images > report-icons
    public enum ReportIconNames
    {
        /// <summary>
        /// Member names are used as written, in lower case, so renaming one breaks the match with
        /// the icon file of the same name.
        /// </summary>
        project,
        custodians,
        collections,
        myprojects,
        filters,
        testing,
        progress,
        settings,
        folder,
        reports,
        filetypes,
        duplicates,
        emails,
        tags,
        daterange,
        box,
        cabinet
    }
}
