/*
 * Untyped ArrayList of store items exposed to COM, with its indexer also reachable through plain
 * methods.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace IxvaroMimeStoreExpander
{
	[ComVisible(true)]
	[GuidAttribute("4CB1D3F5-9019-449f-ACDA-2A3E73BF13B6")]
	[ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
	public class MimeStoreItems : System.Collections.ArrayList
	{
		/// <summary>
		/// An index outside 0 to Count-1 throws ArgumentOutOfRangeException.
		/// </summary>
		public virtual object GetByIndex(int index) {return this[index];}
		public virtual void   SetByIndex(int index, object value) {this[index] = value;}
	}
}
