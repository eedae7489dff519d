using System;
using DiscoveryPortal.Common;

namespace DiscoveryPortal.Ixvaro;

[Serializable]
public class IxvaroDocumentId : IdentityValueObject<int>
{
	public IxvaroDocumentId(int value) : base(value) { }
	
	/// <summary>
	/// Implicit conversions let a IxvaroDocumentId and an int be used interchangeably.
	/// </summary>
	public static implicit operator int(IxvaroDocumentId exportId) => exportId.value;
	public static implicit operator IxvaroDocumentId(int value) => new(value);
}
