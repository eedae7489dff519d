namespace IXVARO.EdaData.PeopleMonikers;

/// <summary>
/// Object that is used to send a paginated list of people monikers across services.
/// </summary>
[DebuggerDisplay("ResultCount: {ResultCount}")]
public sealed class PeopleMonikerList
{
    /// <summary>
    /// Gets the number of pages necessary to display all the people monikers, given the page size value.
    /// </summary>
    public int PageCount
    {
        get
        {
            // Given the page size and the result count, figure out how many pages are necessary
            int pages;
            // A PageSize of zero throws DivideByZeroException here.
            pages = ResultCount / PageSize;
            // Any remainder adds a partial last page. For example, 45 results with a page size of
            // 20 give 2 full pages plus 1, so 3. A ResultCount of 0 gives 0 pages.
            if (ResultCount % PageSize > 0)
            {
                pages++;
            }

            return pages;
        }
    }

    /// <summary>
    /// Gets or sets which page of people monikers this object represents.
    /// </summary>
    public int PageNumber { get; set; }

    /// <summary>
    /// Gets or sets the maximum number of people monikers that were requested in the list.
    /// </summary>
    public int PageSize { get; set; }

    /// <summary>
    /// Gets or sets the people monikers that are being requested/sent.
    /// </summary>
    public IEnumerable<PeopleMoniker>? PeopleMonikers { get; set; }

    /// <summary>
    /// Gets or sets the total number of people monikers that match a given request, and may or may not be enclosed in this object.
    /// </summary>
    public int ResultCount { get; set; }
}
