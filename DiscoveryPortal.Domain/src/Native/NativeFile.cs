/*
 * Wraps a file path string as a value record, with implicit conversions to and from string.
 */
using DiscoveryPortal.Common;

namespace DiscoveryPortal.Domain.Native;

public sealed record NativeFile : ValueRecord<string>
{
	public NativeFile(string value)
		: base(value)
	{
	}

	public static implicit operator string(NativeFile nativeFile)
	{
		// A null NativeFile throws here because value is read without a null check.
		return nativeFile.value;
	}

	public static implicit operator NativeFile(string nativeFile)
	{
		return new NativeFile(nativeFile);
	}
}
