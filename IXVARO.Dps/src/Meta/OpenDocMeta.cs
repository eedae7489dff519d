/*
 * Extracts OpenDocument metadata, first through the shared mapping layer and, if that throws, by
 * reading the office:meta element from the package XML directly. The fallback checks encryption
 * first and stops if the document is encrypted. Otherwise it opens the file or buffer as a zip and
 * parses meta.xml or content.xml, or parses the whole input as XML when the zip yields no node.
 * One namespace manager built in the constructor serves every XPath lookup, and the node found is
 * mapped field by field onto the document, with dates going through the base class helpers.
 */
using System;
using System.IO;
using System.Xml;
using IXVARO.Dps.Decryption;
using IXVARO.FileIdentification;
using VELMELIA.Logging;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Dps.Meta
{
    public class OpenDocMeta : MetadataMapperBase, IMetadataFormat
    {
        #region Fields
        /// <summary>
        /// Built once per instance; its prefixes must match the ones used in the XPath constants
        /// below.
        /// </summary>
        private XmlNamespaceManager _metaNamespaceMgr;

        private const string OfficeMetaRoot_Xpath   = "//office:meta";
        private const string Title_Xpath            = "//dc:title";
        private const string Descritpion_Xpath      = "//dc:description";
        private const string Creator_Xpath          = "//dc:creator";
        private const string Subject_Xpath          = "//dc:subject";
        private const string LastAuthor_Xpath       = "//meta:initial-creator";
        private const string Applicaton_Xpath       = "//meta:generator";
        private const string Revision_Xpath         = "//meta:editing-cycles";
        private const string Keywords_Xpath         = "//meta:keyword";
        private const string Template_Xpath         = "//meta:template/@title";
        /// <summary>
        /// dc:date is read as the last-modified date and passed to UpdateDocDates together with
        /// meta:creation-date.
        /// </summary>
        private const string LastMod_Xpath          = "//dc:date";
        private const string LastPrint_Xpath        = "//meta:print-time";
        private const string Created_Xpath          = "//meta:creation-date";
        private const string ChilkatBundleKey       = "CHILKAT_UNLOCK_CODE";
        #endregion

        #region Constructors
        public OpenDocMeta()
        {
            XmlDocument metaXmlDoc;

            metaXmlDoc = new XmlDocument();
            _metaNamespaceMgr = new XmlNamespaceManager(metaXmlDoc.NameTable);

            // Any new XPath that uses another prefix needs its namespace added here, or the XPath
            // selection will throw for an undefined prefix.
            _metaNamespaceMgr.AddNamespace("office", "urn:oasis:names:tc:opendocument:xmlns:office:1.0");
            _metaNamespaceMgr.AddNamespace("meta", "urn:oasis:names:tc:opendocument:xmlns:meta:1.0");
            _metaNamespaceMgr.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");
        }
        #endregion

        #region Public Methods

        public void ExtractMetadata(DpsDocument target, MetadataFlags metadataFlag, byte[] buffer = null)
        {
            bool isSuccessful = false;

            // extract metadata using the the filemeta extractor via our mapping layer
            try
            {
                isSuccessful = ExtractMetadataMapper(target, metadataFlag, buffer);
            }
            catch (Exception)
            {
                // just swallow this exception and try and extract the metadata based on  sepcification
                // due to unknown issues with the mapping layer for open doc
            }

            // The base mapper returns true whenever it does not throw, so this fallback runs only
            // after an exception in the mapping layer.
            if (!isSuccessful)
            {
                // extract metadata using the xml from the official xml document of open doc spec
                ExtractMetadataUsingOpenDocFormat(target, buffer);
            }
        }
        #endregion

        #region Non-Public Methods

        /// <summary>
        /// Returns true only when an office:meta node was found and applied; any exception is
        /// logged and turned into false.
        /// </summary>
        private bool ExtractMetadataUsingOpenDocFormat(DpsDocument target, byte[] buffer = null)
        {
            bool result = false;
            try
            {
                // Detection runs only while IsEncrypted is still null, so a value set earlier, for
                // example by the ENCRYPTED property in the mapping layer, is kept.
                target.IsEncrypted = target.IsEncrypted ?? IsEncrypted(target, buffer);

                // An encrypted document returns false before any zip or XML work, leaving the
                // metadata fields untouched.
                if (target.IsEncrypted.GetValueOrDefault())
                    return false;

                XmlNode metaNode = null;

                // first try and extract xml meta from the meta.zml in
                // the compound of the opendoc file - this is the fastest manner.
                // there will be no meta.xml or content.xml if the file is encrypted since the content of them is inflated and 
                // stored into another file.
                using (var zip = new Chilkat.Zip())
                {
                    zip.UnlockComponent(ChilkatBundleKey);

                    if (buffer == null)
                    {
                        // If the zip cannot be opened, metaNode stays null and the plain-XML
                        // attempt below runs; if it opens but has neither entry,
                        // LocateMetadataNode throws and that attempt is skipped.
                        if (zip.OpenZip(target.WorkingFile))
                        {
                            metaNode = LocateMetadataNode(zip);
                        }
                    }
                    else //use the buffer to extract the metadata
                    {
                        if (zip.OpenFromMemory(buffer))
                        {
                            metaNode = LocateMetadataNode(zip);
                        }
                    }

                    // if we didnt find meta node using chilkat, then load from the stream and try to find the meta node again
                    if (metaNode == null)
                    {
                        // Reached when the input does not open as a zip or its XML has no
                        // office:meta node; the whole input is then loaded as one XML document,
                        // and a load failure ends in the catch below.
                        using (Stream stream = target.WorkingFile.OpenRead(buffer))
                        {
                            XmlDocument meta = new XmlDocument();

                            meta.Load(stream);
                            
                            metaNode = LocateMetadataNode(meta);
                        }
                    }
                }

                if (metaNode != null)
                {
                    // A found node is applied even if most of its child fields are missing; those
                    // fields become empty strings.
                    AssignMetadaNode(target, metaNode);

                    result = true;
                }
            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Warning("Unable to extract OpenDoc metadata from " + target.FullPath + ". " + ex.ToLogMessage(20));
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Tries meta.xml before content.xml; the chosen entry is inflated fully into memory and
        /// loaded as XML.
        /// </summary>
        private XmlNode LocateMetadataNode(Chilkat.Zip zip)
        {
            Chilkat.ZipEntry metaStreamEntry;

            // worth noting that Chilkat might not find the entry.
            metaStreamEntry = zip.FirstMatchingEntry("meta.xml");

            if (metaStreamEntry == null)
            {
                metaStreamEntry = zip.FirstMatchingEntry("content.xml");
            }

            if (metaStreamEntry == null)
            {
                // Thrown instead of returning null, so the caller's plain-XML retry is not
                // attempted for such a package and the outer catch returns false.
                throw new FileNotFoundException("Files (meta.xml or content.xml) not found in OpenDocument file.");
            }

            // load the stream of zml into an XmlDocument
            XmlDocument manifestXmlDoc = new XmlDocument();
            using (var ms = new MemoryStream(metaStreamEntry.Inflate()))
            {
                manifestXmlDoc.Load(ms);
            }

            return LocateMetadataNode(manifestXmlDoc);
        }

        private XmlNode LocateMetadataNode(XmlDocument xmlDoc)
        {
            return xmlDoc.SelectSingleNode(OfficeMetaRoot_Xpath, this._metaNamespaceMgr);
        }

        /// <summary>
        /// Overwrites the text fields with whatever the node holds, so a missing element sets its
        /// field to an empty string instead of keeping the previous value.
        /// </summary>
        private void AssignMetadaNode(DpsDocument target, XmlNode metaNode)
        {
            string sTemp;

            target.Title = MarkupFormatsHelper.SingleNodeValue(metaNode, this._metaNamespaceMgr, Title_Xpath);
            target.Author = MarkupFormatsHelper.SingleNodeValue(metaNode, this._metaNamespaceMgr, Creator_Xpath);
            target.LastAuthor = MarkupFormatsHelper.SingleNodeValue(metaNode, this._metaNamespaceMgr, LastAuthor_Xpath);
            target.Program = MarkupFormatsHelper.SingleNodeValue(metaNode, this._metaNamespaceMgr, Applicaton_Xpath);
            target.Comments = MarkupFormatsHelper.SingleNodeValue(metaNode, this._metaNamespaceMgr, Descritpion_Xpath);
            target.Subject = MarkupFormatsHelper.SingleNodeValue(metaNode, this._metaNamespaceMgr, Subject_Xpath);
            target.Template = MarkupFormatsHelper.SingleNodeValue(metaNode, this._metaNamespaceMgr, Template_Xpath);
            // All meta:keyword elements are joined with single spaces into one Keywords string.
            target.Keywords = MarkupFormatsHelper.MultiNodeValue(metaNode, this._metaNamespaceMgr, Keywords_Xpath);

            // Revision is set only when editing-cycles parses as an integer; otherwise the earlier
            // value is kept.
            if (int.TryParse(MarkupFormatsHelper.SingleNodeValue(metaNode, this._metaNamespaceMgr, Revision_Xpath), out int revision))
            {
                target.Revision = revision;
            }

            string sDate1 = MarkupFormatsHelper.SingleNodeValue(metaNode, this._metaNamespaceMgr, Created_Xpath);
            string sDate2 = MarkupFormatsHelper.SingleNodeValue(metaNode, this._metaNamespaceMgr, LastMod_Xpath);
            // Created is handled first so the LastMod update knows whether it was accepted; text
            // that does not parse leaves that date unchanged.
            UpdateDocDates(target, sDate1, sDate2);

            sTemp = MarkupFormatsHelper.SingleNodeValue(metaNode, this._metaNamespaceMgr, LastPrint_Xpath);
            if (ParseAndValidateDateTime(sTemp, target, "LastPrint", out DateTime lastPrint))
                target.LastPrint = lastPrint;
        }

        /// <summary>
        /// Looks up a decryption format for the document's category and type; if none is found the
        /// document counts as not encrypted, otherwise the check reads the working file when buffer
        /// is null and the buffer otherwise.
        /// </summary>
        private bool IsEncrypted(DpsDocument target, byte[] buffer)
        {
            DecryptionProvider decryptionProvider = new DecryptionProvider();
            IDecryptionFormat decryptionFormat = decryptionProvider.GetDecryptionFormat(target.FileCat, target.FileType, target.OfficeCategory);

            if (decryptionFormat != null)
            {
                if (buffer == null)
                {
                    return decryptionFormat.IsEncrypted(target.WorkingFile);
                }
                else
                {
                    return decryptionFormat.IsEncrypted(buffer);
                }
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
