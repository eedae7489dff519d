/*
 * Builds an indented text log of a parse: Create starts an empty buffer, and each Indent returns a
 * trace that writes into that same buffer with two more spaces of indent. When GenerateTrace is
 * off, AppendLine writes nothing and Indent returns the same instance.
 */
using System.Diagnostics;
using System.Text;

namespace ZalsaRen.Analytics.EmailThreading.Parsing
{
    public class ParseTrace
    {
        private readonly StringBuilder _builder;
        private readonly string _indent;

        private static readonly bool GenerateTrace;

        [DebuggerStepThrough]
        private ParseTrace(StringBuilder builder, string indent)
        {
            _builder = builder;
            _indent = indent;
        }

        public static ParseTrace Create()
        {
            return new ParseTrace(new StringBuilder(), "");
        }

        public string Trace
        {
            get { return _builder.ToString(); }
        }

        public void AppendLine(string line)
        {
            if (GenerateTrace)
            {
                _builder.Append(_indent);
                _builder.AppendLine(line);
            }
        }

        [DebuggerStepThrough]
        public ParseTrace Indent()
        {
            if (!GenerateTrace)
            {
                return this;
            }

            return new ParseTrace(_builder, _indent + "  ");
        }
    }
}
