/*
 * Holds parsed RTF pieces as trimmed text. The subclasses only mark whether a piece is plain text
 * or a control word.
 */
using System;

namespace IXVARO.Dps.FormatHelpers
{
    public class RtfObject
    {
        public RtfObject(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            // Null input throws, and whitespace-only input becomes an empty string.
            Text = text.Trim();
        }

        public string Text { get; private set; }
    }

    public class RtfText : RtfObject
    {
        public RtfText(string text)
            : base(text)
        {
        }
    }

    public class RtfControlWord : RtfObject
    {
        public RtfControlWord(string name)
            : base(name)
        {
        }
    }
}
