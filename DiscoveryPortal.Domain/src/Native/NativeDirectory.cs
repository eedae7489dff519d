/*
 * Wraps a directory path string as a value record, with implicit conversions to and from string.
 */
using DiscoveryPortal.Common;

namespace DiscoveryPortal.Domain.Native;

public sealed record NativeDirectory : ValueRecord<string>
{
	public NativeDirectory(string value)
		: base(value)
	{
	}

	public static implicit operator string?(NativeDirectory? nativeDirectory)
	{
		// A null directory converts to a null string instead of throwing.
		return nativeDirectory?.value;
	}

	public static implicit operator NativeDirectory(string nativeDirectory)
	{
		return new NativeDirectory(nativeDirectory);
	}
}
