/*
 * Groups per-field value counts for XML output: a Facet names one field and holds Items, each a
 * word with the number of documents that contain it. The short attribute names keep the serialized
 * output small, and the parameterless constructors let XmlSerializer build both types.
 * SearchResults fills Items through the list directly.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace IXVARO.Eda.Search
{
    public class Facet
    {
        [XmlAttribute("F")]
        public string Field { get; set; }
        private List<Item> _Items = new List<Item>();


        public Facet() { }
        public Facet(string field)
        {
            this.Field = field;
        }


        /// <summary>
        /// Get-only; XmlSerializer adds deserialized items into the existing list.
        /// </summary>
        [XmlArray]
        public List<Item> Items
        {
            get { return _Items; }
        }


        public void AddFacetItem(string field, string word, int documentCount) {
            _Items.Add(new Item(field, word, documentCount));
        }


        public class Item
        {
            [XmlAttribute("F")]
            public string Field { get; set; }

            [XmlAttribute("W")]
            public string Word { get; set; }

            [XmlAttribute("DC")]
            public int DocumentCount { get; set; }



            public Item() { }
            public Item(string field, string word, int documentCount)
            {
                this.Field = field;
                this.Word = word;
                this.DocumentCount = documentCount;
            }
        }
    }
}
