/*
 * A property bag of header, footer, status bar, tabbed name and title bar texts, of the kind
 * NewPage returns.
 */
namespace OutsideIn.Options
{
    public class MarginText
    {
        /// <summary>
        /// Each text has its own long length property, and this class does not keep the text and
        /// its length in step.
        /// </summary>
        public long FooterLen { get; set; }
        public string Footer { get; set; }
        public long HeaderLen { get; set; }
        public string Header { get; set; }
        public long StatusBarLen { get; set; }
        public string StatusBar { get; set; }
        public long TabbedNameLen { get; set; }
        public string TabbedName { get; set; }
        public long TitleBarLen { get; set; }
        public string TitleBar { get; set; }
    }
}
