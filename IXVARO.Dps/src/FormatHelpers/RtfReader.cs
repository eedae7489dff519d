using System.Collections.Generic;
using System.IO;
using System.Text;
using VELMELIA.GenUtils.Extensions;

namespace IXVARO.Dps.FormatHelpers
{
    /// <summary>
    /// Reads RTF as a flat run of control words (name without the backslash or parameter, e.g.
    /// "objclass") and texts. Group braces only end a text; line breaks are dropped, as RTF does;
    /// \\, \{, \} and \'hh are text characters; other control symbols (such as \*) are control
    /// words named by their symbol.
    /// </summary>
    public class RtfReader
    {
        private readonly TextReader _reader;

        public RtfReader(TextReader reader)
        {
            _reader = reader;
        }

        public IEnumerable<RtfObject> Read()
        {
            var text = new StringBuilder();
            int c;
            while ((c = _reader.Read()) != -1)
            {
                char ch = (char)c;
                if (ch == '\r' || ch == '\n')
                    continue;

                if (ch != '{' && ch != '}' && ch != '\\')
                {
                    text.Append(ch);
                    continue;
                }

                if (ch == '\\')
                {
                    int next = _reader.Peek();
                    if (next == '\\' || next == '{' || next == '}')
                    {
                        text.Append((char)_reader.Read());
                        continue;
                    }
                    if (next == '\'')
                    {
                        _reader.Read();
                        var hex = new string(new[] { (char)_reader.Read(), (char)_reader.Read() });
                        text.Append((char)hex.HexStringToBytes()[0]);
                        continue;
                    }
                }

                if (text.ToString().Trim().Length > 0)
                    yield return new RtfText(text.ToString());
                text.Clear();

                if (ch == '\\')
                    yield return new RtfControlWord(ReadControlWord());
            }

            if (text.ToString().Trim().Length > 0)
                yield return new RtfText(text.ToString());
        }

        /// <summary>
        /// Moves on to the next control word of that name; false when the run ends first.
        /// </summary>
        public static bool MoveToNextControlWord(IEnumerator<RtfObject> objects, string word)
        {
            while (objects.MoveNext())
            {
                if (objects.Current is RtfControlWord && objects.Current.Text == word)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Moves on to the next text and returns it; an empty text when the run ends first.
        /// </summary>
        public static string GetNextText(IEnumerator<RtfObject> objects)
        {
            while (objects.MoveNext())
            {
                if (objects.Current is RtfText)
                    return objects.Current.Text;
            }
            return string.Empty;
        }

        /// <summary>
        /// The next text read as hex digits (white space ignored), as \objdata holds its bytes.
        /// </summary>
        public static byte[] GetNextTextAsByteArray(IEnumerator<RtfObject> objects)
        {
            var hex = new StringBuilder();
            foreach (char ch in GetNextText(objects))
            {
                if (!char.IsWhiteSpace(ch))
                    hex.Append(ch);
            }
            return hex.ToString().HexStringToBytes();
        }

        /// <summary>
        /// The native data of an \objdata payload: an OLE1 object header (version, format id 2 for
        /// an embedded object, then the length-prefixed class, topic and item names) followed by
        /// the data's length and the data. A payload that is not an embedded object header is
        /// returned as it is.
        /// </summary>
        public static byte[] ExtractObjectData(byte[] objData)
        {
            const int EmbeddedFormat = 2;
            if (objData == null || objData.Length < 12 || System.BitConverter.ToInt32(objData, 4) != EmbeddedFormat)
                return objData;

            int pos = 8;
            for (int i = 0; i < 3; i++)
            {
                int length = System.BitConverter.ToInt32(objData, pos);
                if (length < 0 || pos + 4 + length + 4 > objData.Length)
                    return objData;
                pos += 4 + length;
            }

            int size = System.BitConverter.ToInt32(objData, pos);
            pos += 4;
            if (size < 0 || pos + size > objData.Length)
                return objData;

            var native = new byte[size];
            System.Buffer.BlockCopy(objData, pos, native, 0, size);
            return native;
        }

        private string ReadControlWord()
        {
            int first = _reader.Read();
            if (first == -1)
                return string.Empty;
            if (!char.IsLetter((char)first))
                return ((char)first).ToString();

            var name = new StringBuilder().Append((char)first);
            while (_reader.Peek() != -1 && char.IsLetter((char)_reader.Peek()))
                name.Append((char)_reader.Read());

            // The numeric parameter, then one space that only delimits the word.
            if (_reader.Peek() == '-')
                _reader.Read();
            while (_reader.Peek() != -1 && char.IsDigit((char)_reader.Peek()))
                _reader.Read();
            if (_reader.Peek() == ' ')
                _reader.Read();

            return name.ToString();
        }
    }
}
