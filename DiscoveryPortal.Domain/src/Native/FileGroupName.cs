/*
 * Wraps a group name string as a value record, with two preset names and implicit conversions to
 * and from string.
 */
using DiscoveryPortal.Common;

namespace DiscoveryPortal.Domain.Native;

public sealed record FileGroupName : ValueRecord<string>
{
	public static FileGroupName Default { get; } = new FileGroupName("<DEFAULT>");


	public static FileGroupName None { get; } = new FileGroupName("");


	public FileGroupName(string value)
		: base(value)
	{
	}

	public static implicit operator string(FileGroupName name)
	{
		// A null FileGroupName throws here because value is read without a null check.
		return name.value;
	}

	public static implicit operator FileGroupName(string name)
	{
		return new FileGroupName(name);
	}
}
