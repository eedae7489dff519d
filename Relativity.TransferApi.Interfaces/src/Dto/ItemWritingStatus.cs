/*
 * Distinguishes an item written new from one that replaced an existing item; the default value
 * zero matches neither member.
 */
namespace Relativity.TransferApi.Interfaces.Dto
{
	public enum ItemWritingStatus
	{
		Created = 1,

		Overwritten = 2
	}
}
