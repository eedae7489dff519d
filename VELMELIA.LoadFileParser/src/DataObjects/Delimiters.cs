/*
 * Holds three separator strings, each defaulting to a one-character string built from a fixed code
 * point; the setters can replace them with strings of any length.
 */
namespace VELMELIA.LoadFileParser.DataObjects;

public sealed class Delimiters
{
    private const int CommaDefault = 20; // 0x14.
    private const int NewlineDefault = 174; // 0xAE?: '®'.
    private const int QuoteDefault = 254; // 0xFE?: 'þ'.

    public string Comma { get; set; } = new((char)CommaDefault, 1); // Comma.

    public string Newline { get; set; } = new((char)NewlineDefault, 1);

    public string Quote { get; set; } = new((char)QuoteDefault, 1); // ThornLower.
}
