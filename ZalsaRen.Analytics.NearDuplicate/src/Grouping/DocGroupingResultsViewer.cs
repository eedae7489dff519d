/*
 * Declares the handler signature for events carrying GroupingCompletedEventArgs.
 */
namespace ZalsaRen.Analytics.NearDuplicate.Grouping
{
    public delegate void GroupCompletedEventHandler(object sender, GroupingCompletedEventArgs e);
}
