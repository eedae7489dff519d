// Stand-in for the mshtml COM interop (Internet Explorer's HTML document object). The document
// parses what is written to it, and its body's innerText is the rendered text of its innerHTML
// (block elements and <br> start new lines, entities decoded), worked out with HtmlAgilityPack.
using System.Net;
using System.Text;
using HtmlAgilityPack;

namespace mshtml
{
    public interface IHTMLElement
    {
        string innerHTML { get; set; }

        string innerText { get; set; }
    }

    public interface IHTMLDocument2
    {
        IHTMLElement body { get; }

        void write(params object[] psarray);

        void close();
    }

    public class HTMLDocumentClass : IHTMLDocument2
    {
        private readonly HtmlBodyElement _body = new HtmlBodyElement();

        public IHTMLElement body => _body;

        public void write(params object[] psarray)
        {
            var html = new StringBuilder();
            foreach (var part in psarray)
                html.Append(part);
            var document = new HtmlDocument();
            document.LoadHtml(html.ToString());
            _body.innerHTML = document.DocumentNode.SelectSingleNode("//body")?.InnerHtml ?? html.ToString();
        }

        public void close()
        {
        }
    }

    internal sealed class HtmlBodyElement : IHTMLElement
    {
        private static readonly string[] BlockElements = { "p", "div", "br", "tr", "li", "h1", "h2", "h3", "h4", "h5", "h6", "table", "blockquote", "pre" };

        public string innerHTML { get; set; } = string.Empty;

        public string innerText
        {
            get
            {
                var document = new HtmlDocument();
                document.LoadHtml(innerHTML ?? string.Empty);
                var text = new StringBuilder();
                AppendText(document.DocumentNode, text);
                return text.ToString().Trim();
            }
            // Newlines are HTML-encoded and kept as text in this stub, unlike Internet Explorer,
            // which turns them into <br>.
            set => innerHTML = WebUtility.HtmlEncode(value);
        }

        private static void AppendText(HtmlNode node, StringBuilder text)
        {
            foreach (var child in node.ChildNodes)
            {
                if (child.NodeType == HtmlNodeType.Text)
                {
                    text.Append(WebUtility.HtmlDecode(child.InnerText));
                    continue;
                }
                if (child.NodeType != HtmlNodeType.Element || child.Name == "script" || child.Name == "style")
                    continue;

                bool block = System.Array.IndexOf(BlockElements, child.Name) >= 0;
                if (block && text.Length > 0 && text[text.Length - 1] != '\n')
                    text.Append("\r\n");
                AppendText(child, text);
                if (block && child.Name != "br" && text.Length > 0 && text[text.Length - 1] != '\n')
                    text.Append("\r\n");
            }
        }
    }
}
