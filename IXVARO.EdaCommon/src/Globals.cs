namespace IXVARO.EdaCommon;

using System.Text;

public static class Globals
{
	/// <summary>
	/// The ANSI code page that non-Unicode text is held in (Windows-1252), the same on every
	/// platform the program runs on.
	/// </summary>
	public static readonly Encoding EncodingDefault = Encoding.GetEncoding(1252);
}
