/*
 * Names the stages an explore callback can report, including an error state.
 */
namespace ExploreCallbacks
{
	public enum ExploreCallbackState
	{
		Queued,
		ProcessingStarted,
		ProcessingComplete,
		PopulateStarted,
		PopulateComplete,
		Error
	}
}
