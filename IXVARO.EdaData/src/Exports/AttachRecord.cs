/*
 * Carries four attachment fields that ParseAttachData reads from, and ToString writes to, one
 * vertical-tab-separated string in the order names, numbers, parent, range.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IXVARO.EdaData.Exports;

[DebuggerDisplay("AttachParent:{AttachParent}")]
public sealed class AttachRecord
{
	public ICollection<string> AttachNamesCollection =>
		!string.IsNullOrWhiteSpace(AttachNames) ? AttachNames.Split(';') : Array.Empty<string>();

	public ICollection<string> AttachNumbersCollection =>
		!string.IsNullOrWhiteSpace(AttachNumbers) ? AttachNumbers.Split(';') : Array.Empty<string>();

	public string AttachNames { get; set; } = string.Empty;
	public string AttachNumbers { get; set; } = string.Empty;
	public string AttachParent { get; set; } = string.Empty;
	public string AttachRange { get; set; } = string.Empty;

	public static AttachRecord ParseAttachData(string? attachData)
	{
		// Null, empty or whitespace input gives a record with all four fields empty.
		if (string.IsNullOrWhiteSpace(attachData)) return new AttachRecord();

		// At least four parts are expected; any parts after the fourth are dropped.
		var parts = attachData.Split('\v');
		return new AttachRecord
		{
			AttachNames = parts[0],
			AttachNumbers = parts[1],
			AttachParent = parts[2],
			AttachRange = parts[3]
		};
	}

	public override string ToString() => string.Join("\v", AttachNames, AttachNumbers, AttachParent, AttachRange);
}
