/*
 * Holds the uploader client's data in plain classes: account details with project and server lists
 * and service flags, an upload manifest describing what is sent and from where, per-file upload
 * containers, client, matter and workspace identifiers with credentials, and a receipt with
 * identifiers and paths. clsClientUploaderData bundles one manifest, one receipt and one user data
 * object. Every collection and nested object is created along with its owner, and the data members
 * are public fields or properties, so callers can fill them in any order. Only the manifest has
 * logic: it sums container sizes, formats byte counts through a shared converter, and renders a
 * text summary shaped by projectType and uploadType.
 */
#region --- using directives ---
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
#endregion

namespace valmeNix.Client.Uploader
{
    #region userData
    // used for the primary datastore for the application
    public class clsClientUploaderUserData
    {
        #region variables
        /// <summary>
        /// Code reading additionalServices, projectList or relativityServerList on a new user data
        /// object gets a default object or an empty list rather than null. This holds until
        /// something assigns null over the field.
        /// </summary>
        public clsClientUploaderAdditionalServices additionalServices = new clsClientUploaderAdditionalServices();
        public bool bAutoReinstall = false;
        public string clientVersion = "";
        public string email = "";
        public string phone = "";
        public List<clsClientUploaderProjectList> projectList = new List<clsClientUploaderProjectList>();
        public List<clsClientUploaderRelativityServer> relativityServerList = new List<clsClientUploaderRelativityServer>();
        public bool bValidLogin = false;
        /// <summary>
        /// Nothing in this class sets userID or bValidLogin, so they keep -1 and false until other
        /// code assigns them.
        /// </summary>
        public int userID = -1;
        public string userMsg = "";
        public string userName = "";
        #endregion variables

        /// <summary>
        /// when true the application will use the beta servers for communicaiton
        /// </summary>
        public bool BetaMode { get; set; }
    }

    /// <summary>
    /// Five independent flags, all false by default; nothing here checks one against another.
    /// </summary>
    public class clsClientUploaderAdditionalServices
    {
        #region variables
        public bool bCluster = false;
        public bool bCreateImages = false;
        public bool bDeDup = false;
        public bool bDeNIST = false;
        public bool bOCR = false;
        #endregion variables
    }

    public class clsClientUploaderRelativityServer
    {
        #region variables
        public string DisplayName = "";
        public int ID = -1;
        public string ServerName = "";
        public bool bEnableCreateClients = false;
        public bool bEnableCreateMatters = false;
        public bool bEnableCreateWorkspaces = false;
        public bool bPromptForClients = false;
        public bool bPromptForMatters = false;
        #endregion variables

        public override string ToString()
        {
            // Returns DisplayName, so that text is what the server entry shows as a string. The
            // field starts as an empty string, but if null is later assigned, calling ToString on
            // it throws NullReferenceException.
            return DisplayName.ToString();
        }
    }

    public class clsClientUploaderProjectList
    {
        #region variables
        public string projectDisplayName = "";
        public int projectID = -1;
        public string projectTableName = "";
        #endregion variables

        public override string ToString()
        {
            // Follows the same pattern as the server entry: the project's display name is its text
            // form, and a null projectDisplayName would throw here.
            return projectDisplayName.ToString();
        }
    }

    /// <summary>
    /// FormatType is a free string with an empty default; no shown code restricts its values.
    /// </summary>
    public class clsClientUploaderField
    {
        public int ID = -1;
        public string FieldName = "";
        public string DisplayName = "";
        public string FormatType = "";
    }
    #endregion userData

    #region manifest
    public class clsClientUploaderManifest
    {
        #region variables
        /// <summary>
        /// The property has only a getter, so callers cannot replace the dictionary, but they can
        /// add, change and remove entries in the one created with the manifest.
        /// </summary>
        public IDictionary<string, string> AdditionalProperties { get; } = new Dictionary<string, string>();
        /// <summary>
        /// The application determines Categories to scan from the data being uploaded. This list is provided to the server for deciding what actions to take with the data.
        /// </summary>
        public List<string> CategoriesToCollect = new List<string>();
        public string clientContainerPath = "";
        public string clientfolderPath = "";
        public string containerFilename = "";
        public string CloudExploreCaseName { get; set; }
        /// <summary>
        /// contactType, projectType and uploadType have no initializer, so a new manifest holds
        /// each enum's zero value; ToString branches on projectType and uploadType.
        /// </summary>
        public clsClientUploaderContactType contactType;
        public List<string> FoldersToScan = new List<string>();
        public string phoneNumber = "";
        public int projectID = -1;
        public string projectName = "";
        public clsClientUploaderProjectType projectType;
        public clsReltivityInfo ReltivityInfo = new clsReltivityInfo();
        /// <summary>
        /// The billable, folder and uncompressed byte counts are doubles set from outside;
        /// containerByteCount is the only size derived here.
        /// </summary>
        public double billableByteCount = 0;
        public bool bBetaMode = false;
        public double folderByteCount = 0;
        public string SourceApplication { get; set; }
        public string TargetApplication { get; set; }
        public string UploadDataType { get; set; }
        public int ScanFileCount = 0;
        public string targetTimeZone = "";
        public double uncompressedByteCount = 0;
        public List<clsUploadContainer> uploadContainers = new List<clsUploadContainer>();
        public string uploadName = "";
        public string custodianName = "";
        public string uploadNotes = "";
        public clsClientUploaderUploadType uploadType;
        public string userEmailAddress = "";
        public int userID = -1;
        public string userName = "";
        public bool bResume = false;
        /// <summary>
        /// when scanning is enamled this list of passwords will be sent along with the data. This is used by ediscovery and other services when decyrpting the uploaded files.
        /// </summary>
        public List<string> passwordList = new List<string>();
        #endregion variables

        #region get
        /// <summary>
        /// Formats billableByteCount through the shared converter on each read; ToString does not
        /// print this value.
        /// </summary>
        public string billableByteCountGigs
        {
            get
            {
                return btyesToString(billableByteCount);
            }
        }

        /// <summary>
        /// Sums byteCount over every container on each read, with no caching. Two containers of
        /// 1000 and 2500 bytes give 3500, and an empty list gives 0. A container made with the
        /// parameterless constructor and never sized holds -1, so it lowers the total by one.
        /// </summary>
        public double containerByteCount
        {
            get
            {
                double retVal = 0;
                foreach (clsUploadContainer c in uploadContainers)
                {
                    retVal += c.byteCount;
                }
                return retVal;
            }
        }

        public string folderSizeGigs
        {
            get
            {
                return btyesToString(folderByteCount);
            }
        }

        public string uncompressedSizeGigs
        {
            get
            {
                return btyesToString(uncompressedByteCount);
            }
        }

        public string uploadSizeGigs
        {
            get
            {
                return btyesToString(containerByteCount);
            }
        }
        #endregion get

        #region to string
        /// <summary>
        /// Builds the summary in three parts. First comes a project section chosen by projectType,
        /// then an information section chosen by uploadType. Last come the application names, an
        /// optional case name and the notes, which are always written.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("ValmeNix Upload Summary");
            sb.AppendLine("\tusername: " + userName);
            // Enum.GetName returns null for a value that is not a named member, and string
            // concatenation treats null as empty, so such a value prints an empty label rather
            // than throwing.
            sb.AppendLine("\tupload type: " + Enum.GetName(typeof(clsClientUploaderUploadType), uploadType));
            // A projectType outside the listed cases matches no branch, so no project lines are
            // written after the username and upload type.
            switch (projectType)
            {
                case clsClientUploaderProjectType.NEW_PROJECT:
                case clsClientUploaderProjectType.EXISTING_PROJECT:
                case clsClientUploaderProjectType.LOAD_FILE_ONLY:
                case clsClientUploaderProjectType.ECA_ONLY:
                case clsClientUploaderProjectType.LOAD_FILES:
                case clsClientUploaderProjectType.QUAROVIK_UFDR:
                case clsClientUploaderProjectType.QUAROVIK_LOAD_FILE:
                    // In the project section, an upload type other than FILE, FOLDER or SCAN adds
                    // no file lines, but the project type, names and time zone are still written.
                    switch (uploadType)
                    {
                        case clsClientUploaderUploadType.FILE:
                            sb.AppendLine("file to upload: " + containerFilename);
                            sb.AppendLine("\t\tupload size: " + uploadSizeGigs);
                            break;
                        case clsClientUploaderUploadType.FOLDER:
                            sb.AppendLine("\t\tfolder to upload: " + clientfolderPath);
                            sb.AppendLine("\t\tfolder size: " + folderSizeGigs);
                            break;
                        // For SCAN the folder list is written here and again under Scan
                        // Information below, both times in FoldersToScan order.
                        case clsClientUploaderUploadType.SCAN:
                            sb.AppendLine("\t\tfolder(s) to upload:");
                            foreach (string f in FoldersToScan)
                            {
                                sb.AppendLine("\t\t\t" + f);
                            }
                            sb.AppendLine("\t\tfolder size: " + folderSizeGigs);
                            break;
                    }
                    sb.AppendLine("\tproject type: " + Enum.GetName(typeof(clsClientUploaderProjectType), projectType));
                    sb.AppendLine("\t\tproject name: " + projectName);
                    sb.AppendLine("\t\tupload name: " + uploadName);
                    sb.AppendLine("\t\tTimeZone: " + targetTimeZone);
                    break;

                // CONTACT_PM writes no file lines; it writes the contact method, email address and
                // phone instead.
                case clsClientUploaderProjectType.CONTACT_PM:
                    sb.AppendLine("\tproject type: " + Enum.GetName(typeof(clsClientUploaderProjectType), projectType));
                    sb.AppendLine("\t\tproject name: " + projectName);
                    sb.AppendLine("\t\tupload name: " + uploadName);
                    sb.AppendLine("\t\thow to contact: " + Enum.GetName(typeof(clsClientUploaderContactType), contactType));
                    sb.AppendLine("\t\temail address: " + userEmailAddress);
                    sb.AppendLine("\t\tPhone: " + phoneNumber);
                    sb.AppendLine("\t\tTimeZone: " + targetTimeZone);
                    break;
                case clsClientUploaderProjectType.UNDEFINED:
                    // An UNDEFINED project type writes only the project type line, so a manifest
                    // whose projectType was never set still gives a summary. An enum field left
                    // unassigned holds 0; whether that is UNDEFINED depends on the enum's declaration.
                    sb.AppendLine("\tproject type: " + Enum.GetName(typeof(clsClientUploaderProjectType), projectType));
                    break;
            }
            // This switch runs whichever project branch ran, including when none matched, so its
            // section always follows the project lines.
            switch (uploadType)
            {
                case clsClientUploaderUploadType.FILE:
                    sb.AppendLine("");
                    sb.AppendLine("File Information:");
                    sb.AppendLine("\tfile to upload: " + containerFilename);
                    sb.AppendLine("\tupload size: " + uploadSizeGigs);
                    break;
                case clsClientUploaderUploadType.FOLDER:
                    sb.AppendLine("");
                    sb.AppendLine("File Information:");
                    sb.AppendLine("\tfolder to upload: " + clientfolderPath);
                    // The uncompressed size line appears only when uncompressedByteCount is
                    // positive; at 0 or below it is left out.
                    if (uncompressedByteCount > 0)
                    {
                        sb.AppendLine("\tuncompressed size: " + uncompressedSizeGigs);
                    }
                    break;
                case clsClientUploaderUploadType.SCAN:
                    sb.AppendLine("");
                    sb.AppendLine("Scan Information:");
                    sb.AppendLine("\tfolders to scan:");
                    foreach (string f in FoldersToScan)
                    {
                        sb.AppendLine("\t\t" + f);
                    }
                    sb.AppendLine("\tCategories to Collect:");
                    foreach (string c in CategoriesToCollect)
                    {
                        sb.AppendLine("\t\t" + c);
                    }
                    break;
            }
            sb.AppendLine("");
            sb.AppendLine("Source Application: " + SourceApplication);
            sb.AppendLine("Target Application: " + TargetApplication);
            sb.AppendLine("Upload data type: " + UploadDataType);
            // The case name line is written only when CloudExploreCaseName holds non-whitespace
            // text. The application and data type lines are always written and end empty when
            // their properties are null.
            if (!string.IsNullOrWhiteSpace(CloudExploreCaseName))
            {
                sb.AppendLine("Cloud Explore case name: " + CloudExploreCaseName);
            }
            sb.AppendLine("");
            sb.AppendLine("Notes:");
            // uploadNotes gets a single leading tab, so in a multi-line note only the first line
            // is indented.
            sb.AppendLine("\t" + uploadNotes);
            return sb.ToString();
        }

        /// <summary>
        /// Internal byte to string converter so we don't have to include it via reference.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private string btyesToString(double bytes)
        {
            // Delegates to ValmeNix.Common.clsBytesToString so that every size property here
            // shares one formatting rule.
            return ValmeNix.Common.clsBytesToString.bytesToString(bytes);
        }
        #endregion to string
    }

    /// <summary>
    /// The IDs default to -1, and the names, username and password default to empty strings.
    /// </summary>
    public class clsReltivityInfo
    {
        public int ClientID = -1;
        public string ClientName = "";
        public int MatterID = -1;
        public string MatterName = "";
        public string RelativityPassword = "";
        public string RelativityUsername = "";
        public int WorkspaceID = -1;
        public string WorkspaceName = "";
    }

    /// <summary>
    /// completed starts false whichever constructor is used. The two-argument constructor sets only
    /// the name and size, while the parameterless one leaves byteCount at -1.
    /// </summary>
    public class clsUploadContainer
    {
        public clsUploadContainer()
        { }

        public clsUploadContainer(string filename, double byteCount)
        {
            this.fileName = filename;
            this.byteCount = byteCount;
        }

        public bool completed = false;
        public double byteCount = -1;
        public string fileName = "";
    }
    #endregion manifest

    #region receipt
    /// <summary>
    /// This is the return value from the file transfer server.
    /// 
    /// The client produces receipts for each file that is uploaded.
    /// 
    /// </summary>
    public class clsClientUploaderReceipt
    {
        #region variables
        /// <summary>
        /// Unlike the manifest, the receipt exposes AdditionalProperties as a writable field, so
        /// the whole dictionary can be replaced, including with null.
        /// </summary>
        public Dictionary<string, string> AdditionalProperties = new Dictionary<string, string>();
        public string FtpURL = "";
        /// <summary>
        /// importLogID defaults to 0, while the other IDs in these classes default to -1.
        /// </summary>
        public int importLogID = 0;
        public int newProjectID = -1;
        /// <summary>
        /// Each new receipt gets a fresh GUID string in the standard hyphenated form, so two
        /// receipts differ in uniqueKey unless it is assigned.
        /// </summary>
        public string uniqueKey = Guid.NewGuid().ToString();
        public string uploadFileName = "";
        public string uploadPath = "";
        public int uploadRequestID = -1;
        public int FtpTransferChunkSize { get; set; } = 32768;  // default value: 32kb


        #endregion variables

    }
    #endregion
    /// <summary>
    /// subclass that defines the absolute position of elements being carried around by the uploader application.
    /// </summary>
    public class clsClientUploaderData
    {
        #region variables
        /// <summary>
        /// A new instance always holds three fresh objects. The fields are public and can be
        /// reassigned, so two data objects share a manifest, receipt or user data only when the
        /// same one is assigned to both.
        /// </summary>
        public clsClientUploaderManifest manifest = new clsClientUploaderManifest();
        public clsClientUploaderReceipt receipt = new clsClientUploaderReceipt();
        public clsClientUploaderUserData userData = new clsClientUploaderUserData();
        #endregion variables
    }
}
