/*
 * Numbers the expander kinds for COM callers, with None as -1.
 */
using System.Runtime.InteropServices;

namespace IxvaroMimeStoreExpander
{
	[ComVisible(true)]
	[GuidAttribute("21029389-219B-4f10-8595-C5B609DBEB62")]
	public enum IxvaroMimeStoreExpanderType {
		None = -1,
		DbxExpander = 0,
		MboxExpander = 1,
	}
}
