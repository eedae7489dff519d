/*
 * Overlay mode plus an optional key field and multi-field behaviour, set by the overlay builders.
 */
using System;

namespace Relativity.Import.V1.Models.Settings
{
	[Serializable]
	public class OverlaySettings
	{
		public OverlayMode Mode { get; set; }
		public string KeyField { get; set; }
		public MultiFieldOverlayBehaviour MultiFieldOverlayBehaviour { get; set; }
	}
}
