using System;
using DiscoveryPortal.Common;

namespace DiscoveryPortal.Ixvaro;

[Serializable]
public class IxvaroCaseId : IdentityValueObject<Guid>
{
	public IxvaroCaseId(Guid value) : base(value) { }
	
	/// <summary>
	/// Implicit conversions let a IxvaroCaseId and a Guid be used interchangeably.
	/// </summary>
	public static implicit operator Guid(IxvaroCaseId id) => id.value;
	public static implicit operator IxvaroCaseId(Guid value) => new IxvaroCaseId(value);
}
