/*
 * Wraps an int workspace id as an identity value object, with implicit conversions to and from
 * int.
 */
using DiscoveryPortal.Common;

namespace DiscoveryPortal.Domain.Relativity;

public sealed class RelativityWorkspaceId : IdentityValueObject<int>
{
	public RelativityWorkspaceId(int id)
		: base(id)
	{
	}

	public static implicit operator int(RelativityWorkspaceId id)
	{
		// A null id throws when converted to int.
		return id.value;
	}

	public static implicit operator RelativityWorkspaceId(int id)
	{
		return new RelativityWorkspaceId(id);
	}
}
