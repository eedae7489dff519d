/*
 * Lists the states of an Ed session; no member has value 2.
 */
namespace IXVARO.IxvaroInterop.EdSessions
{
	public enum EdSessionStatus
	{
		Nothing = 0,
		Inventorying = 1,
		Processing = 3,
		Cancelled = 4,
		Aborted = 5,
		Completed = 6
	}
}
