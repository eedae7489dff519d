namespace IXVARO.Eda.Reports.DataDefinitions
{
    /// <summary>
    /// This is a stubbed out class that gets a null report so that I don't
    /// have to do the null checking on every call.
    /// </summary>
    internal class rptUndefined : Report
    {
        public rptUndefined()
        {
            this.ReportID = ReportIDs.Undefined;
            this.Name = "Undefined Report";
            this.Description = "Undefined report description.";
            this.Category = ReportCategories.General;
            this.Icon = ReportIconNames.reports;
            this.IsFooterVisible = true;
            // The condition 1 = 2 is never true, so the query returns no rows but still keeps the
            // tblInventory columns. Callers can therefore use this report without null checks.
            this.SimpleSQL = "SELECT * FROM tblInventory WHERE 1 = 2;";
        }
    }
}
