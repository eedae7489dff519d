namespace OILink.API
{
    /// <summary>
    /// Page margins in twips, sent with DASetOption.
    /// </summary>
    public interface IMargins
    {
        long Top { get; set; }

        long Bottom { get; set; }

        long Left { get; set; }

        long Right { get; set; }
    }
}
