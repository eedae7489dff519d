// Stand-in helper shared by the Aspose.Words, Aspose.Cells and Aspose.Slides stand-ins (compiled
// into each): opens an Office Open XML package (a zip of XML parts) and reads its document
// properties from docProps/core.xml, app.xml and custom.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace AsposeStandIn
{
    internal sealed class OoxmlPackage
    {
        public static readonly XNamespace Rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private static readonly XNamespace PackageRel = "http://schemas.openxmlformats.org/package/2006/relationships";
        private static readonly XNamespace Cp = "http://schemas.openxmlformats.org/package/2006/metadata/core-properties";
        private static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";
        private static readonly XNamespace DcTerms = "http://purl.org/dc/terms/";
        private static readonly XNamespace Ep = "http://schemas.openxmlformats.org/officeDocument/2006/extended-properties";
        private static readonly XNamespace Custom = "http://schemas.openxmlformats.org/officeDocument/2006/custom-properties";
        private static readonly XNamespace Vt = "http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes";

        private readonly Dictionary<string, byte[]> _parts = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        public OoxmlPackage(Stream stream)
        {
            // Read from the start, as the library does when a caller hands the same stream over again.
            if (stream.CanSeek)
                stream.Position = 0;
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            copy.Position = 0;
            try
            {
                using (var zip = new ZipArchive(copy, ZipArchiveMode.Read))
                {
                    foreach (var entry in zip.Entries)
                    {
                        using (var s = entry.Open())
                        using (var ms = new MemoryStream())
                        {
                            s.CopyTo(ms);
                            _parts["/" + entry.FullName.TrimStart('/')] = ms.ToArray();
                        }
                    }
                }
            }
            catch (InvalidDataException ex)
            {
                throw new InvalidDataException("The stand-in reads only Office Open XML (zip) documents: " + ex.Message, ex);
            }
        }

        public bool Has(string part) => _parts.ContainsKey(part);

        public IEnumerable<string> PartNames => _parts.Keys;

        public XDocument Xml(string part)
        {
            byte[] data;
            if (!_parts.TryGetValue(part, out data))
                return null;
            using (var ms = new MemoryStream(data))
                return XDocument.Load(ms);
        }

        /// <summary>The relationships of a part: id to absolute target part name.</summary>
        public Dictionary<string, string> Relationships(string part)
        {
            var result = new Dictionary<string, string>();
            var dir = part.Substring(0, part.LastIndexOf('/') + 1);
            var relsPart = dir + "_rels/" + part.Substring(dir.Length) + ".rels";
            var rels = Xml(relsPart);
            if (rels == null)
                return result;
            foreach (var r in rels.Root.Elements(PackageRel + "Relationship"))
            {
                if ((string)r.Attribute("TargetMode") == "External")
                    continue;
                result[(string)r.Attribute("Id")] = Resolve(dir, (string)r.Attribute("Target"));
            }
            return result;
        }

        public IEnumerable<string> RelatedByType(string part, string typeSuffix)
        {
            var dir = part.Substring(0, part.LastIndexOf('/') + 1);
            var rels = Xml(dir + "_rels/" + part.Substring(dir.Length) + ".rels");
            if (rels == null)
                return Enumerable.Empty<string>();
            return rels.Root.Elements(PackageRel + "Relationship")
                .Where(r => ((string)r.Attribute("Type") ?? "").EndsWith(typeSuffix, StringComparison.Ordinal))
                .Select(r => Resolve(dir, (string)r.Attribute("Target")))
                .ToList();
        }

        private static string Resolve(string dir, string target)
        {
            if (target.StartsWith("/"))
                return target;
            var parts = new List<string>((dir + target).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            for (int i = 0; i < parts.Count; i++)
            {
                if (parts[i] == "..") { parts.RemoveAt(i); if (i > 0) parts.RemoveAt(i - 1); i -= 2; if (i < -1) i = -1; }
                else if (parts[i] == ".") { parts.RemoveAt(i); i--; }
            }
            return "/" + string.Join("/", parts);
        }

        /// <summary>The main part the package's root relationship names (the document, workbook or presentation).</summary>
        public string MainPart => RelatedByType("/", "/officeDocument").FirstOrDefault();

        public string Core(string name)
        {
            var core = Xml("/docProps/core.xml");
            var el = core?.Root.Elements().FirstOrDefault(e => e.Name.LocalName == name);
            return el?.Value;
        }

        public string App(string name)
        {
            var app = Xml("/docProps/app.xml");
            return app?.Root.Element(Ep + name)?.Value;
        }

        public DateTime CoreDate(string name)
        {
            DateTime d;
            var text = Core(name);
            return text != null && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d)
                ? DateTime.SpecifyKind(d, DateTimeKind.Utc)
                : DateTime.MinValue;
        }

        /// <summary>Custom properties in file order: name, typed value.</summary>
        public List<KeyValuePair<string, object>> CustomProperties()
        {
            var result = new List<KeyValuePair<string, object>>();
            var custom = Xml("/docProps/custom.xml");
            if (custom == null)
                return result;
            foreach (var p in custom.Root.Elements(Custom + "property"))
            {
                var v = p.Elements().FirstOrDefault();
                if (v == null)
                    continue;
                object value;
                switch (v.Name.LocalName)
                {
                    case "i1": case "i2": case "i4": case "int": case "ui1": case "ui2": case "ui4": case "uint":
                        value = int.Parse(v.Value, CultureInfo.InvariantCulture); break;
                    case "r4": case "r8": case "decimal":
                        value = double.Parse(v.Value, CultureInfo.InvariantCulture); break;
                    case "bool":
                        value = v.Value == "1" || v.Value.Equals("true", StringComparison.OrdinalIgnoreCase); break;
                    case "filetime": case "date":
                        value = DateTime.SpecifyKind(DateTime.Parse(v.Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal), DateTimeKind.Utc); break;
                    default:
                        value = v.Value; break;
                }
                result.Add(new KeyValuePair<string, object>((string)p.Attribute("name"), value));
            }
            return result;
        }

        /// <summary>An OOXML colour "RRGGBB" or "AARRGGBB" as a Color; Empty for none or "auto".</summary>
        public static System.Drawing.Color ParseColor(string hex)
        {
            if (string.IsNullOrEmpty(hex) || hex == "auto")
                return System.Drawing.Color.Empty;
            int argb = int.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (hex.Length <= 6)
                argb = unchecked((int)0xFF000000) | argb;
            return System.Drawing.Color.FromArgb(argb);
        }
    }
}
