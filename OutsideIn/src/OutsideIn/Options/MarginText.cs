using System.Collections.Generic;

namespace OutsideIn.Options
{
    /// <summary>
    /// This handles including text in the margins of you PDF when the PDF file options are
    /// defines.
    /// 
    /// Examples:
    /// There may be times when you want different font or color text in specific margins of the document.
    /// The technique there is to create MarginText instances for each of those types of text.  You can 
    /// specify many specialized margins using this capability.
    /// </summary>
    public class MarginText
    {
        /// <summary>
        /// The list o of locations where you may want to include text in.
        /// Each bit is used in the export interface definition, so you can
        /// specify 100's of combinations without additional code.
        /// </summary>
        public enum Location
        {
            /// <summary>
            /// The high byte gives the margin position (0x01 to 0x06) and the low byte the line (1
            /// to 3); for example, TopCenterLine2 is 0x0200 + 0x0002 = 0x0202.
            /// </summary>
            TopLeftLine1 = 0x0100 + 0x0001, TopLeftLine2 = 0x0100 + 0x0002, TopLeftLine3 = 0x0100 + 0x0003,
            TopCenterLine1 = 0x0200 + 0x0001, TopCenterLine2 = 0x0200 + 0x0002, TopCenterLine3 = 0x0200 + 0x0003,
            TopRightLine1 = 0x0300 + 0x0001, TopRightLine2 = 0x0300 + 0x0002, TopRightLine3 = 0x0300 + 0x0003,
            BottomLeftLine1 = 0x0400 + 0x0001, BottomLeftLine2 = 0x0400 + 0x0002, BottomLeftLine3 = 0x0400 + 0x0003,
            BottomCenterLine1 = 0x0500 + 0x0001, BottomCenterLine2 = 0x0500 + 0x0002, BottomCenterLine3 = 0x0500 + 0x0003,
            BottomRightLine1 = 0x0600 + 0x0001, BottomRightLine2 = 0x0600 + 0x0002, BottomRightLine3 = 0x0600 + 0x0003
        };

        /// <summary>
        /// The dictionary information of locations and the text they should include.
        /// You can include more than one location in a set of text using much like the
        /// search strings in searchng.
        /// </summary>
        public Dictionary<Location, string> TextList { get; set; } = new Dictionary<Location, string>();
        /// <summary>
        /// Construction for a location when the string is provided.
        /// </summary>
        /// <param name="TextLocation">See Dictionary for details.</param>
        /// <param name="Text">The text for the specified location.</param>
        public MarginText(Location TextLocation, string Text)
        {
            AddMarginText(TextLocation, Text);
        }
        /// <summary>
        /// Construction when the locations and text are already bundled in a dictionary.
        /// </summary>
        /// <param name="TextList"></param>
        public MarginText(Dictionary<Location, string> TextList)
        {
            // Copies entries one at a time into this instance's own dictionary, so the dictionary
            // passed in is not kept.
            foreach (Location l in TextList.Keys)
            {
                AddMarginText(l, TextList[l]);
            }
        }

        /// <summary>
        /// Used to include text in a location specified by the Location enum.
        /// 
        /// If you include say 'TopCenterLine1 | TopCenterLine2' then the text that results 
        /// is line 1 and line 2 in the top center.  If you don't have enough text the 
        /// position will default to line 3 position.  In that case then the text will be
        /// center justified, that is it will not be in the top center, but just center
        /// of the page.
        /// 
        /// Using the search like 'or' operator will force you into the next available
        /// lines, while leaving the text otherwise justified.
        /// </summary>
        /// <param name="TextLocation">The location to put the text in.</param>
        /// <param name="Text">The text for that location.</param>
        public void AddMarginText(Location TextLocation, string Text)
        {
            // The indexer adds a new entry or replaces an existing one, so repeated locations
            // never throw.
            TextList[TextLocation] = Text;
        }
        /// <summary>
        /// This allows locations and text to be combined into a single dictionary, which is used
        /// in te lower level API.  This is an overloaded case of the prior case.
        /// </summary>
        /// <param name="TextList">The collection of Location and text</param>
        public void AddMarginText(Dictionary<Location, string> TextList)
        {
            // Entries merge into the current text; on a duplicate location the new text wins.
            foreach (Location l in TextList.Keys)
            {
                AddMarginText(l, TextList[l]);
            }
        }

        /// <summary>
        /// Default construction and use the AddMarginText to specify the
        /// locations and values of the Marginal text fields.
        /// </summary>
        public MarginText()
        {
        }
    }
}
