/*
 * Pairs a case's database status with an exception recorded for it.
 */
using System;

namespace DiscoveryPortal.Ixvaro;

[Serializable]
public class IxvaroCaseStatus
{
	public IxvaroDatabaseStatus DatabaseStatus {get; init;}
	public Exception Exception {get; init;}
}
