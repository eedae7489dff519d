/*
 * Native-file column options; each index stays null unless its builder step sets it.
 */
using System;

namespace Relativity.Import.V1.Models.Settings
{
	[Serializable]
	public class NativeSettings
	{
		public int? FilePathColumnIndex { get; set; }
		public int? FileNameColumnIndex { get; set; }
	}
}
