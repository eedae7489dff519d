using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace IXVARO.Dps
{
    /// <summary>
    /// Provides a nested navigator for a collection of <see cref="UriPoint"/> instances.
    /// </summary>
    public class UriNavigator : List<UriPoint>
    {
        #region Fields
        private string _compositeUri;
        private string _compositeName;
        private string _outputFile;
        #endregion

        #region Properties
        public int CurrentPointIndex {get;set;}

        /// <summary>
        /// Gets the uri point for the current element<see cref="CurrentPointIndex"/> .
        /// </summary>
        public UriPoint CurrentPoint { get { return this[CurrentPointIndex]; } }

        /// <summary>
        /// Gets the outermost uri point.
        /// </summary>
        public UriPoint EndPoint { get { return this.Last(); } }

        /// <summary>
        /// Gets the innermost uri point.
        /// </summary>
        public UriPoint StartPoint { get { return this.First(); } }
        
        /// <summary>
        /// Gets a value representing whether the current element <see cref="CurrentPointIndex"/> 
        /// is also the outermost uri point <see cref="EndPoint"/>.
        /// </summary>
        public bool IsEndPoint { get { return CurrentPointIndex >= Count - 1; } }

        /// <summary>
        /// Gets or sets the path or file to be used as output for extraction.
        /// </summary>
        public string OutputFile
        {
            get
            {
                return _outputFile;
            }
            set
            {
                if (value != _outputFile)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        // initialize the output path if it doesnt exist.
                        string directory = Path.GetDirectoryName(value);

                        if (!Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }
                    }

                    _outputFile = value;

                    // apply the output to all uri points
                    ForEach(u =>
                        {
                            u.OutputFile = value;
                        });
                }
            }
        }

        /// <summary>
        /// Gets the uri point for the element <see cref="CurrentPointIndex"/> + 1.
        /// </summary>
        public UriPoint NextPoint
        {
            get
            {
                if (CurrentPointIndex + 1 <= EndPoint.Index)
                {
                    return this[CurrentPointIndex + 1];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the uri point for the element <see cref="CurrentPointIndex"/> - 1.
        /// </summary>
        public UriPoint PreviousPoint
        {
            get
            {
                if (CurrentPointIndex > 0)
                {
                    return this[CurrentPointIndex - 1];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets a value representing whether the current point can be extracted.
        /// This property returns true if the <see cref="OutputFile"/> path has been set.
        /// </summary>
        public bool IsExtractionCapable
        {
            get
            {
                return (!string.IsNullOrEmpty(OutputFile));
            }
        }

        /// <summary>
        /// Gets a value representing if any file names were assigned to the uri locaters.
        /// </summary>
        public bool HasNames
        {
            get
            {
                if (Count > 0)
                {
                    return this.Any(u => !string.IsNullOrWhiteSpace(u.CompositeName));
                }

                return false;
            }
        }
        #endregion
        
        #region Constructors.
        private UriNavigator()
        {

        }

        private UriNavigator(IEnumerable<UriPoint> points)
        {
            AddRange(points);
        }

        #endregion
        
        #region Methods
        public static IEnumerable<string> ParseCompositePart(string compositePart)
        {
            if (compositePart.Contains("?"))
            {
                string[] parts = compositePart.Split('?');

                List<string> cParts = new List<string>();

                foreach (string p in parts)
                {
                    cParts.Add(UnescapeCompositePart(p));
                }

                return cParts.ToArray();
            }
            else
            {
                return new[] { UnescapeCompositePart(compositePart) };
            }
        }

        public static string EscapeCompositePart(string compositePart)
        {
            const string delim = "&#124;";
            const string qm = "&#63;";

            var sb = new StringBuilder(compositePart);
            sb.Replace("|", delim);
            sb.Replace("?", qm);

            return sb.ToString();
        }

        public static string UnescapeCompositePart(string compositePart)
        {
            const string delim = "&#124;";
            const string qm = "&#63;";

            var sb = new StringBuilder(compositePart);
            sb.Replace(delim, "|");
            sb.Replace(qm, "?");
            sb.Replace("&Delim;", "?");

            return sb.ToString();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            int i = 0;

            sb.AppendLine("UriNavigator");

            sb.AppendLine(string.Format(" - Element Count: {0}", this.Count));
            sb.AppendLine(string.Format(" - OutputFile: {0}", this.OutputFile));
            sb.AppendLine(string.Format(" - CompositeUri: {0}", this._compositeUri));
            sb.AppendLine(string.Format(" - CompositeName: {0}", this._compositeName));
            sb.AppendLine(string.Format(" - CurrentPoint: {0}", this.CurrentPointIndex));

            sb.AppendLine("Structure:");

            foreach (UriPoint point in this)
            {
                i++;

                string space = new string(' ', (i * 3));

                sb.AppendFormat(" -{0}){1} {2} [{3}]",
                    i, space, point.Provider.ToString(), point.Locator);

                if (!string.IsNullOrEmpty(point.CompositeName))
                    sb.AppendFormat(" ({0})", point.CompositeName);

                sb.AppendLine();
            }

            sb.AppendLine("------------------");

            return sb.ToString();
        }
        #endregion

        #region Static Methods
        public static UriNavigator CreateNavigator()
        {
            return new UriNavigator();
        }

        /// <summary>
        /// Returns a <see cref="UriNavigator"/> instance from a composite uri.
        /// A composite uri is a question mark delimited (?) series of provider specific uri sources and lengths.
        /// Example: 
        /// ntfs://C:\work\myImage.001?ewf:///0/1048576
        /// Describes where to retrieve the next store as a file location at location 
        /// ntfs://C:\work\myImage.001 which will have the first 1048576 bytes skipped.
        /// </summary>
        /// <param name="compositeUri">The composite uri to decompose and use for instantiation.</param>
        /// <returns>A <see cref="UriNavigator"/> instance.</returns>
        public static UriNavigator CreateNavigator(string compositeUri, string compositeName)
        {
            return CreateNavigator(compositeUri, compositeName, "");
        }

        /// <summary>
        /// Returns a <see cref="UriNavigator"/> instance from a composite uri and assigns
        /// the output path wherein extracted files will be stored.
        /// A composite uri is a question mark delimited (?) series of provider specific uri sources and lengths.
        /// Example: 
        /// ntfs://C:\work\myImage.001?ewf:///0/1048576
        /// Describes where to retrieve the next store as a file location at location 
        /// ntfs://C:\work\myImage.001 which will have the first 1048576 bytes skipped.
        /// </summary>
        /// <param name="compositeUri">The composite uri to decompose and use for instantiation.</param>
        /// <param name="outputFile">The output file path.</param>
        public static UriNavigator CreateNavigator(string compositeUri, string compositeName, string outputFile)
        {
            var points = new List<UriPoint>();

            string[] storeParts = ParseCompositePart(compositeUri).ToArray();

            for (int i = 0; i < storeParts.Length; i++)
            {
                string locator;
                Expanders expander = ExpanderMappings.GetExpanderForUriPart(storeParts[i], out locator);

                points.Add(new UriPoint(expander, i, locator));
            }

            var navigate = new UriNavigator(points)
            {
                OutputFile = outputFile,
                _compositeUri = compositeUri
            };

            // apply the name parts
            navigate.ApplyNames(compositeName);

            return navigate;
        }

        /// <summary>
        /// Generates a Composite part of a uri from a <see cref="DpsDocument"/>
        /// </summary>
        public static string GetCompositeUriPart(DpsDocument item)
        {
            string locator = string.Empty;

            string scheme = ExpanderMappings.GetUriIdentifier(item);
            locator = item.UriLocator;

            return scheme + "://" + locator;
        }
        #endregion

        #region Private Methods
        private static bool TryGetCompositeNamePart(string[] nameParts, int index, out string compositeNamePart)
        {
            if (index >= 0 && index < nameParts.Length)
            {
                compositeNamePart = nameParts[index];
                return true;
            }
            else
            {
                compositeNamePart = string.Empty;
                return false;
            }
        }

        private void ApplyNames(string compositeName)
        {
            this._compositeName = compositeName;

            string[] nameParts = ParseCompositePart(compositeName).ToArray();

            for (int i = 0; i < this.Count; i++)
            {
                string namePart;

                if (!TryGetCompositeNamePart(nameParts, i + 1, out namePart))
                {
                    namePart = "unknown";
                }

                this[i].CompositeName = namePart;
            }
        }
        #endregion
    }
}
