using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace IXVARO.Licensing
{
	/// <summary>
	///     Extensions for XML structures.
	/// </summary>
	public static class XmlExtensions
	{
		/// <summary>
		///     Returns the value of the first child node with the specified name.
		/// </summary>
		/// <param name="element">
		///     <see cref="System.Xml.Linq" /> xml structure.
		/// </param>
		/// <param name="name">The child node's name to find.</param>
		/// <returns>The value of the matched element or <c>null</c>.</returns>
		public static string GetFirstChildValue(this XDocument element, string name)
		{
			// Searches the whole document, not only direct children; the first match in document
			// order wins.
			var node = element.Descendants(name).FirstOrDefault();
			return node?.Value;
		}

		/// <summary>
		///     Returns a value indicating whether the <paramref name="document" /> has nodes with the
		///     <paramref name="nodeNames" />.
		/// </summary>
		/// <param name="document">
		///     <see cref="System.Xml.Linq" /> xml structure.
		/// </param>
		/// <param name="nodeNames">The names to search for in the <paramref name="document" />.</param>
		/// <returns>A value indicating whether the nodes were found.</returns>
		public static bool HasNamedNodes(this XDocument document, params string[] nodeNames)
		{
			// An empty name list yields true.
			return nodeNames.All(name => document.Descendants(name).Any());
		}

		/// <summary>
		///     Validates the <paramref name="document" /> contains at least one element named
		///     <paramref name="nodeName" />.
		/// </summary>
		/// <param name="document">
		///     <see cref="System.Xml.Linq" /> xml structure.
		/// </param>
		/// <param name="nodeName">The node to search for in the <paramref name="document" />.</param>
		public static void ThrowIfNoNodesWithName(this XDocument document, string nodeName)
		{
			if(!document.HasNamedNodes(nodeName)) {
				throw new System.ArgumentException(
					$"Expected xml structure to have at least one {nodeName} node.");
			}
		}

		/// <summary>
		/// Converts an <see cref="XmlDocument"/> to an <see cref="XDocument"/>.
		/// </summary>
		/// <param name="xmlDoc">The XmlDocument to convert.</param>
		/// <returns>The new <c>XDocument</c> object.</returns>
		public static XDocument ToXDocument(this XmlDocument xmlDoc)
		{
			// MoveToContent skips the declaration and other leading nodes, so the load begins at
			// the root element.
			using (var nodeReader = new XmlNodeReader(xmlDoc)) {
				nodeReader.MoveToContent();
				return XDocument.Load(nodeReader);
			}
		}
	}
}
