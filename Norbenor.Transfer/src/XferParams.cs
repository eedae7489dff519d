using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using System;

namespace Norbenor.Transfer
{
    /// <summary>
    /// The configuration of a file transfer job.
    /// </summary>
    public class XferParams
    {
        /// <summary>
        /// In general, policies clamp transfers at the fastest possible speed without disrupting the existing network load on a given link. Auto-detect capacity will automatically detect the fastest possible speeds on lower-performance networks or network connections. Deprecated, use measured_capacity_ratio in node API instead.
        /// </summary>
        [Obsolete("This method is unreliable for connections faster than 10Mbps, please do not set this.")]
        public bool autoDetectCapacity = false;

        /// <summary>
        /// An arbitrary user assignable token value intended for use by administrative scripts.
        /// </summary>
        public string cookie;

        /// <summary>
        /// Whether to enable on-the-fly creation of directories for a download. You do need write permission on the destination and the source must exist.
        /// </summary>
        public bool createDirs;

        /// <summary>
        /// The largest datagram size that can traverse the network without being dropped.
        /// </summary>
        public int datagramSize = 0;

        /// <summary>
        /// An obsolete option to encrypt using default AES-128 (true) or to not encrypt (false)
        /// </summary>
        [Obsolete("This method offers only two options (don't encrypt and AES-128), use 'cipher' instead for more options. ")]
        public bool encryption = false;

        /// <summary>
        /// The file encryption type to use for over-the-wire transfers. 
        /// </summary>
        public Cipher? cipher = null;

        /// <summary>
        /// The minimum rate in Kbps. The transfer rate may not go below the minimum value even if the network and file system are congested. If autodetection is on, this value is interpreted as a percentage of capacity instead of a Kbps value.
        /// </summary>
        public int minimumRateKbps = 0;

        /// <summary>
        /// The transfer Priorities used to allocate bandwidth during transfers.
        /// </summary>
        public Policy policy;

        /// <summary>
        /// Whether to preserve file timestamps; true will preserve, false will not.
        /// </summary>
        public bool preserveDates;

        /// <summary>
        /// How many seconds after a transfer error, ascp will continue to retry before giving up. Note, only errors detected by ascp are retried.
        /// </summary>
        public int retryTimeoutS;

        /// <summary>
        /// Whether (and how) to exclude symbolic links during a transfer
        /// </summary>
        public SymLinkPolicy? symLinkPolicy;

        /// <summary>
        /// How to compare files at the source and destination when doing a resume. Must be one of [OFF,FILE_ATTRIBUTES,SPARSE_CHECKSUM, FULL_CHECKSUM]
        /// </summary>
        public Resume? resumeCheck;

        /// <summary>
        /// A 32-character encryption passphrase. Do not set to a non-null value unless content protection is to be used for the session.
        /// </summary>
        public string contentProtectionPassphrase = null;

        /// <summary>
        /// Whether to calculate the total size of the job before the transfer starts.
        /// </summary>
        public bool preCalculateJobSize = false;

        /// <summary>
        /// What is the file manifest file format (default is none).
        /// </summary>
        public FileManifestFormat fileManifestFormat;

        /// <summary>
        /// Delete source options (if any)
        /// </summary>
        [Obsolete("Use removeFileAfterTransfer and/or removeEmptyDirectories")]
        public DeleteSource deleteSource;

        /// <summary>
        /// [Default: false] If true, the source files will be deleted after transfer. Directories will be left in place.
        /// </summary>
        public bool removeFileAfterTransfer = false;

        /// <summary>
        /// [Default: false] If true, empty directories will be removed after transfer.
        /// </summary>
        public bool removeEmptyDirectories = false;

        /// <summary>
        /// Skips special files such as named pipes and char/block devices. (default false)
        /// </summary>
        public bool skipSpecialFiles;

        /// <summary>
        /// Preserve file owner (requires preserveFileOwnerGID)
        /// </summary>
        public bool preserveFileOwnerUID;

        /// <summary>
        /// Preserve file owner group (requires preserveFileOwnerUID)
        /// </summary>
        public bool preserveFileOwnerGID;

        /// <summary>
        /// Should this be a "persistent" transfer. Persistent transfers do not exit until a call to terminatePersistentTransfer is made and can run multiple transfer jobs.  See startTransfer() for important usage.
        /// </summary>
        public bool persist;

        /// <summary>
        /// The OverwritePolicy policy to use.
        /// </summary>
        public OverwritePolicy overwritePolicy;

        /// <summary>
        /// IO block size in bytes for read-from-disk.
        /// </summary>
        public int readSize;

        /// <summary>
        /// IO block size in bytes for write-to-disk.
        /// </summary>
        public int writeSize;

        /// <summary>
        /// A JToken representing a set of custom tags.  Tags must be a JSON object expressed as a JToken object.  Reserved tag name "norbenor" cannot be used.
        /// </summary>
        public JObject tags;

        /// <summary>
        /// ascp Path to optional file containing the path to a remote pre/post processing script or command and arguments
        /// </summary>
        public string prePostCommand;

        /// <summary>
        /// Fully qualified path to an optional transfer configuration file that overrides any user or SDK settings. E.g. "C:/Users/username/.norbenor/norbenor.conf"
        /// </summary>
        public string alternateConfigFile;

        /// <summary>
        /// If specified, this will instruct the receiving system to write each file as it is transferring (see .part in the User Guide for more information).
        /// </summary>
        public string partialFileSuffix;

        /// <summary>
        /// If supplied, this will tell ascp to select files newer than the specified time (in minutes). Directories will still be traversed if file is filtered on. Directory timestamps will not be preserved correctly as they will be filtered on directory's own timestamp if newer then the specified time. Use preserve-dates option to ensure directory timestamps.
        /// </summary>
        public int? excludeNewerThan;

        /// <summary>
        /// If supplied, this will tell ascp to select files older than the specified time (in minutes) Directories will still be traversed if file is filtered on. Directory timestamps will not be preserved correctly as they will be filtered on directory's own timestamp if older then the specified time. Use preserve-dates option to ensure directory timestamps.
        /// </summary>
        public int? excludeOlderThan;

        /// <summary>
        /// boolean to enable save-before-overwrite.
        /// </summary>
        public bool saveBeforeOverwriteEnabled;

        /// <summary>
        /// String that, if supplied, will override the default server docroot for transfers as if the --src-base option were used in ascp.  Used in conjunction with the dest property in the JobOrder.
        /// </summary>
        public string sourceRoot;

        /// <summary>
        /// Provides the SSH fingerprint of the remote host against which the SDK can check when negotiating a connection authentication.
        /// </summary>
        public string checkSshFingerprint;

        /// <summary>
        /// This can be used if SSH key checking is enabled but (unexpectedly) it fails.
        /// </summary>
        public bool ignoreSshFingerprint;

        /// <summary>
        /// If a sourceRoot is specified this must be set to true.
        /// </summary>
        public bool applyLocalDocroot;

        /// <summary>
        /// Instructs ascp to detect if a multi-session transfer is a candidate given the value of the multiSessionThreshold when multiplied by the multi_session value in norbenor.conf. The default is 0.
        /// </summary>
        public long multiSessionThreshold;

        /// <summary>
        /// Remove empty source directories rooted at the source directory.
        /// </summary>
        public bool removeEmptySourceDirectory;

        /// <summary>
        /// Delete files at the destination before transferring.
        /// </summary>
        public bool deleteBeforeTransfer;

        /// <summary>
        /// Maximum size of each retransmission request in bytes.
        /// </summary>
        public int? retransmissionRequestMaxSize;

        /// <summary>
        /// Allows byte level resumption of a transfer (--resume-check=bytes) for transfers using HTTP Fallback.  See HTTPFallback.
        /// </summary>
        public HTTPFallback httpFallback;

        /// <summary>
        /// String representing a valid file path to which the ascp process will move the source file after it transfers.
        /// </summary>
        public string moveAfterTransferPath;

        /// <summary>
        /// Path to a root directory where the ascp process can write files to the destination
        /// </summary>
        public string destinationRoot;

        /// <summary>
        /// Whether to preserve atime of source files post transfer. Overrides preserve-dates on a per file basis. (Windows only) (Not supported on FaspStreams)
        /// </summary>
        public bool preserveAccessTime;

        /// <summary>
        /// Whether to preserve adjust the mtime of source files post transfer. Overrides preserve-dates on a per file basis. (Windows only) (Not supported on FaspStreams)
        /// </summary>
        public bool preserveModificationTime;

        /// <summary>
        /// Whether to preserve adjust the atime of source files post transfer. Overrides preserve-dates on a per file basis. (Windows only) (Not supported on FaspStreams)
        /// </summary>
        public bool preserveSourceAccessTime;

        /// <summary>
        /// Whether to preserve adjust the ctime of source files post transfer. Overrides preserve-dates on a per file basis. (Windows only) (Not supported on FaspStreams)
        /// </summary>
        public bool preserveCreationTime;

        /// <summary>
        /// Skip source files that have a duplicate path on the source if the file is a duplicate when the source path is scanned from the root directory. Use only if a duplicate check is not possible. For example, there are multiple top level folders supplied that have a file with the same path that are being transfered in the same session or the source directory is modified while files are being scanned. Use to avoid a transfer error when a file exists with the same path on the source
        /// </summary>
        public bool skipDuplicateCheck;

        /// <summary>
        /// Copy ACLs on windows (Windows only). Use "none" option do not preserve metadata. Use "native" to preserve the metadata if it is compatible between the source and destination. Use "metafile" (Backup-Restore API required to be enabled on Windows) to preserve all metadata as a separate file during the transfer.
        /// </summary>
        public AclOption? aclOption;

        /// <summary>
        /// Copy ACLs on remote if the underlying method is supported there. Use "none" option do not preserve metadata. Use "native" to preserve the metadata if it is compatible between the source and destination. Use "metafile" (Backup-Restore API required to be enabled on Windows) to preserve all metadata as a separate file during the transfer.
        /// </summary>
        public AclOption? remoteAclOption;

        /// <summary>
        /// Copy xattrs on windows (Windows only - not supported for FaspStream transfers at this time). Use "none" option do not preserve metadata. Use "native" to preserve the metadata if it is compatible between the source and destination. Use "metafile" (Backup-Restore API required to be enabled on Windows) to preserve all metadata as a separate file during the transfer.
        /// </summary>
        public ExtendedAttributesOption? extendedAttributesOption;

        /// <summary>
        /// Copy xattrs on remote if the underlying method is supported there. Use "none" option do not preserve metadata. Use "native" to preserve the metadata if it is compatible between the source and destination. Use "metafile" (Backup-Restore API required to be enabled on Windows) to preserve all metadata as a separate file during the transfer.
        /// </summary>
        public ExtendedAttributesOption? remoteExtendedAttributesOption;

        /// <summary>
        /// Report skipped files to the manifest and output (for verbose output) during a transfer. Skipped files are shown after transfered files at the top level job concatenated with any transfered files by iteration (if there was more than one) and sorted by iteration for verbosity. This option has no effecto unless --file-manifest is specified.
        /// </summary>
        public bool reportSkippedFiles;


        /// <summary>
        /// This name is reserved: validate() rejects user tags that use it, and buildCommand places
        /// the SDK tags under it.
        /// </summary>
        private const string NORBENOR_TAG = "norbenor";
        private const string XFER_ID_TAG = "xfer_id";
        private const string XFER_RETRY_TAG = "xfer_retry";

        /// <summary>
        /// [Default: []] the list of paths to exclude from the source file list (E)
        /// </summary>
        public List<string> excludePatterns = new List<string>();

        /// <summary>
        /// The type of file checksum, if any, to perform over the data of any transferred files (k)
        /// </summary>
        public FileChecksum fileChecksum = FileChecksum.NONE;

        /// <summary>
        /// The directory in which to generate the ascp local per-session log file (L)
        /// </summary>
        public string localLogDir = "";

        /// <summary>
        /// The directory in which to generate the ascp remote per-session log file (R)
        /// </summary>
        public string remoteLogDir = "";

        /// <summary>
        /// An optional local base directory for sources (client's uploads only) (-src-base)
        /// </summary>
        public string sourceBase = "";

        /// <summary>
        /// [Default: 10Mbps] The target transfer rate in Kbps. This is the speed at which the sending side attempts to transfer at. It is unlikely to exceed this rate unless the remote side is unable to keep up with the rate or there are network problems. If autodetection is on, this value is interpreted as a percentage of capacity instead of a Kbps value.
        /// </summary>
        public int targetRateKbps = 10000;

        /// <summary>
        /// The TCP port used for initiating the Norbenor session [Default: 22]. This setting typically works when left at the default, but can be adjusted for special cirumstances. (O)
        /// </summary>
        public int tcpPort = 22;


        /// <summary>
        /// Value not used by SDK
        /// </summary>
        public string token = "";

        /// <summary>
        /// The UDP port used for incoming UDP packets[Default: 33001]. This setting typically works when left at the default, but can be adjusted for special cirumstances. (P)
        /// </summary>
        public int udpPort = 33001;

        /// <summary>
        /// file manifest file path (--file-manifest-path) Meaningless unless FileManifestFormat is specified. This should only be set in asyncronous transfer modes where a manifest file is needed prior to transfer start.
        /// </summary>
        public string fileManifestPath = "";

        /// <summary>
        /// The default root is an empty string, so JobOrder falls back to the destination
        /// location's first path when no root is set.
        /// </summary>
        protected internal static readonly string DEFAULT_DESTINATION_ROOT = "";

        internal string getDestinationRoot()
        {
            // A root made only of whitespace is treated as not set.
            if (!string.IsNullOrEmpty(this.destinationRoot) && this.destinationRoot.Trim().Length != 0)
                return this.destinationRoot;
            else
                return DEFAULT_DESTINATION_ROOT;

        }

        /// <summary>
        /// Builds the command passed to ascp.
        /// </summary>
        /// <param name="isUpload"> Whether this is an upload job. If not it is presumed to be a download.</param>
        /// <param name="xferId"> The UUID to assign to the transfer, if any</param>
        /// <param name="xferRetry"> If this is a transfer retry set this to a non-zero value.</param>
        /// <returns></returns>
        virtual protected internal List<string> buildCommand(bool isUpload, Guid xferId, int xferRetry = 0)
        {
            // Only command-line arguments are built here; user, host and paths are added by
            // JobOrder.
            List<string> command = new List<string>();

            if (this.autoDetectCapacity)
            {
                // autoDetectCapacity also switches the -l and -m values below to percentages.
                command.Add("-wf");
            }

            // we started to split Cipher and encryption, but the encryption option seems useless?
            if (this.cipher != null)
            {
                // A set cipher takes priority over the encryption flag; Cipher.NONE turns
                // encryption off explicitly with -T.
                switch (this.cipher)
                {
                    case Cipher.NONE:
                        command.Add("-T");
                        break;
                    case Cipher.AES_128:
                        command.Add("-c");
                        command.Add("aes128");
                        break;
                    case Cipher.AES_192:
                        command.Add("-c");
                        command.Add("aes192");
                        break;
                    case Cipher.AES_256:
                        command.Add("-c");
                        command.Add("aes256");
                        break;
                }
            }
            else if (this.encryption == false)
            {
                // With no cipher, encryption false adds -T, while encryption true adds no flag at
                // all.
                command.Add("-T");
            }

            // Policies without a mapping fall back to "fair" in PolicyHelper.
            command.Add("--policy=" + PolicyHelper.getCommandLineOption(this.policy));
            command.Add("-O" + this.udpPort);
            command.Add("-P" + this.tcpPort);
            // Always passed, so a zero retryTimeoutS is sent as "--retry-timeout=0".
            command.Add("--retry-timeout=" + this.retryTimeoutS);
            if (this.fileManifestFormat == FileManifestFormat.NONE)
            {
                command.Add("--file-manifest=none");
            }
            else
            {
                if (this.fileManifestFormat == FileManifestFormat.TEXT)
                {
                    command.Add("--file-manifest=text");
                }
                // A manifest path is sent for any format other than NONE, but a format flag is
                // sent only for TEXT.
                if (this.fileManifestPath != null && this.fileManifestPath.Length > 0)
                {
                    command.Add("--file-manifest-path=" + this.fileManifestPath);
                }
            }
            // These are already converted properly for autoDetect Capacity
            command.Add("-l" + this.targetRateKbps + ((this.autoDetectCapacity == true) ? "%" : ""));
            // For example targetRateKbps 80 with autoDetectCapacity gives "-l80%"; without it,
            // "-l80" means 80 Kbps.
            command.Add("-m" + this.minimumRateKbps + ((this.autoDetectCapacity == true) ? "%" : ""));

            if (this.symLinkPolicy != null)
            {
                command.Add("--symbolic-links");
                switch (this.symLinkPolicy)
                {
                    case SymLinkPolicy.FOLLOW:
                        command.Add("follow");
                        break;
                    case SymLinkPolicy.COPY:
                        command.Add("copy");
                        break;
                    case SymLinkPolicy.SKIP:
                        command.Add("skip");
                        break;
                    case SymLinkPolicy.COPY_FORCE:
                        command.Add("copy+force");
                        break;
                }
            }

            // Resume Policy
            if (this.resumeCheck != null)
            {
                command.Add("-k");
                switch (this.resumeCheck)
                {
                    case Resume.OFF:
                        command.Add("0");
                        break;
                    case Resume.FILE_ATTRIBUTES:
                        command.Add("1");
                        break;
                    case Resume.SPARSE_CHECKSUM:
                        command.Add("2");
                        break;
                    case Resume.FULL_CHECKSUM:
                        command.Add("3");
                        break;
                }
            }

            // preserve dates if enabled
            if (this.preserveDates)
                command.Add("-p");

            // If skip special files is enabled
            if (this.skipSpecialFiles)
            {
                command.Add("--skip-special-files");
            }

            // file owner UID
            if (this.preserveFileOwnerUID)
            {
                command.Add("--preserve-file-owner-uid");
            }

            // file owner GID
            if (this.preserveFileOwnerGID)
            {
                command.Add("--preserve-file-owner-gid");
            }

            // Datagram Size
            if (this.datagramSize != 0)
                command.Add("-Z" + this.datagramSize);

            // Create directories if needed
            if (this.createDirs)
                command.Add("-d");

            // Local Log Directory
            if (this.localLogDir.Length > 0)
            {
                command.Add("-L");
                command.Add(this.localLogDir);
            }

            // Remote Log Directory
            if (this.remoteLogDir.Length > 0)
            {
                command.Add("-R");
                command.Add(this.remoteLogDir);
            }

            // tags with xferId and xferRetry
            JObject norbenorTag = new JObject();
            // SDK tags always go under the reserved key, so the tags option is sent on every
            // command, even with no user tags.
            norbenorTag.Add(NORBENOR_TAG, createNorbenorTags(xferId, xferRetry));
            // add user defined tags
            if (this.tags != null)
                norbenorTag.Merge(tags);

            command.Add("--tags64");
            // The tags JSON is turned into single-line UTF-8, then Base64, so quotes and spaces
            // need no shell escaping.
            command.Add(Convert.ToBase64String(Encoding.UTF8.GetBytes(norbenorTag.ToString(Formatting.None))));


            // glob pattern exclusions
            if (this.excludePatterns.Count > 0)
            {
                foreach (string pattern in excludePatterns)
                {
                    // validate() limits the list to 16 patterns; each becomes its own "-E"
                    // argument.
                    command.Add("-E" + pattern);
                }
            }

            // Overwrite policy
            if (OverwritePolicy.DIFFERENT_AND_OLDER == this.overwritePolicy)
            {
                // DIFFERENT_AND_OLDER is sent as this single string rather than through
                // OverwritePolicyHelper's "diff+older" mapping.
                command.Add("-o Overwrite=diff,Overwrite=older");
            }
            else
            {
                command.Add("--overwrite=" + OverwritePolicyHelper.getCommandLineOption(this.overwritePolicy));
            }


            // content protection (two options upload/download)
            if (this.contentProtectionPassphrase != null)
            {
                // Only the direction is passed here; the passphrase itself is not put on the
                // command line.
                if (isUpload)
                {
                    command.Add("--file-crypt=encrypt");
                }
                else
                {
                    command.Add("--file-crypt=decrypt");
                }
            }
            if (this.sourceBase != null && this.sourceBase.Trim().Length > 0)
            {
                command.Add("--src-base=" + this.sourceBase);

            }

            if (this.readSize > 0)
            {
                command.Add("-g " + this.readSize);
            }
            if (this.writeSize > 0)
            {
                command.Add("-G " + this.writeSize);
            }

            // Either the newer flag or the obsolete deleteSource value turns this on; both can map
            // to the same flag once.
            if (this.removeFileAfterTransfer || this.deleteSource == DeleteSource.FILES_AND_DIRECTORIES || this.deleteSource == DeleteSource.FILES_ONLY)
                command.Add("--remove-after-transfer");

            if (this.removeEmptyDirectories || this.deleteSource == DeleteSource.EMPTY_DIRECTORIES || this.deleteSource == DeleteSource.FILES_AND_DIRECTORIES)
                command.Add("--remove-empty-directories");

            if (this.preCalculateJobSize == true)
                command.Add("--precalculate-job-size");
            if (!string.IsNullOrEmpty(this.prePostCommand) && this.prePostCommand.Trim().Length > 0)
                command.Add("-e " + this.prePostCommand);
            if (!string.IsNullOrEmpty(this.alternateConfigFile) && this.alternateConfigFile.Trim().Length > 0)
                command.Add("-f " + this.alternateConfigFile);
            if (!string.IsNullOrEmpty(this.partialFileSuffix) && this.partialFileSuffix.Trim().Length > 0)
                command.Add("--partial-file-suffix=" + this.partialFileSuffix);
            if (this.excludeNewerThan != null)
                command.Add("--exclude-newer-than=" + this.excludeNewerThan);
            if (this.excludeOlderThan != null)
                command.Add("--exclude-older-than=" + this.excludeOlderThan);
            if (this.saveBeforeOverwriteEnabled == true)
                command.Add("--save-before-overwrite");
            if (!string.IsNullOrEmpty(this.checkSshFingerprint) && this.checkSshFingerprint.Trim().Length > 0)
                command.Add("--check-sshfp=" + this.checkSshFingerprint);
            if (this.ignoreSshFingerprint == true)
                command.Add("--ignore-host-key");

            if (this.retransmissionRequestMaxSize != null)
            {
                command.Add("-X " + this.retransmissionRequestMaxSize);
            }
            #region fallback http

            if (this.httpFallback != null)
            {
                List<String> fallBackOptions = this.httpFallback.buildCommandOptions();
                foreach (String opt in fallBackOptions)
                {
                    command.Add(opt);
                }
            }

            #endregion fallback http

            #region move after transfer

            // Only null leaves this out, so an empty string still adds the option with an empty
            // value.
            if (this.moveAfterTransferPath != null)
            {
                command.Add("--move-after-transfer=" + this.moveAfterTransferPath);
            }

            #endregion move after transfer
            if (!string.IsNullOrEmpty(this.sourceRoot) && this.sourceRoot.Trim().Length > 0)
                command.Add("--source-prefix=" + this.sourceRoot);
            if (this.applyLocalDocroot == true)
                command.Add("--apply-local-docroot");
            if (this.multiSessionThreshold > 0)
                command.Add("--multi-session-threshold=" + this.multiSessionThreshold);
            if (this.removeEmptySourceDirectory == true)
                command.Add("--remove-empty-source-directory");

            if (this.deleteBeforeTransfer == true)
                command.Add("--delete-before-transfer");

            if (this.aclOption != null)
            {
                switch (this.aclOption)
                {
                    case AclOption.NONE:
                        command.Add("--preserve-acls=none");
                        break;
                    case AclOption.NATIVE:
                        command.Add("--preserve-acls=native");
                        break;
                    case AclOption.METAFILE:
                        command.Add("--preserve-acls=metafile");
                        break;
                }
            }

            if (this.remoteAclOption != null)
            {
                switch (this.remoteAclOption)
                {
                    case AclOption.NONE:
                        command.Add("--remote-preserve-acls=none");
                        break;
                    case AclOption.NATIVE:
                        command.Add("--remote-preserve-acls=native");
                        break;
                    case AclOption.METAFILE:
                        command.Add("--remote-preserve-acls=metafile");
                        break;
                }
            }

            if (this.extendedAttributesOption != null)
            {
                switch (this.extendedAttributesOption)
                {
                    case ExtendedAttributesOption.NONE:
                        command.Add("--preserve-xattrs=none");
                        break;
                    case ExtendedAttributesOption.NATIVE:
                        command.Add("--preserve-xattrs=native");
                        break;
                    case ExtendedAttributesOption.METAFILE:
                        command.Add("--preserve-xattrs=metafile");
                        break;
                }
            }

            if (this.remoteExtendedAttributesOption != null)
            {
                switch (this.remoteExtendedAttributesOption)
                {
                    case ExtendedAttributesOption.NONE:
                        command.Add("--remote-preserve-xattrs=none");
                        break;
                    case ExtendedAttributesOption.NATIVE:
                        command.Add("--remote-preserve-xattrs=native");
                        break;
                    case ExtendedAttributesOption.METAFILE:
                        command.Add("--remote-preserve-xattrs=metafile");
                        break;
                }
            }

            if (this.preserveCreationTime == true)
                command.Add("--preserve-creation-time");
            if (this.preserveModificationTime == true)
                command.Add("--preserve-modification-time");
            if (this.preserveAccessTime == true)
                command.Add("--preserve-access-time");
            if (this.preserveSourceAccessTime == true)
                command.Add("--preserve-source-access-time");
            if (this.skipDuplicateCheck == true)
                command.Add("--skip-dir-traversal-dupes");

            // The enum name in lower case becomes the option value, so enum names must match what
            // the tool accepts.
            if (this.fileChecksum.ToString().ToLower() != "none")
            {
                command.Add("--file-checksum=" + this.fileChecksum.ToString().ToLower());
            }


#region Extended

            // Extended options always come last, after every built-in option.
            List<string> extended = this.getExtendedOptions();
            if (extended != null && extended.Count > 0)
                command.AddRange(extended);

#endregion

            return command;
        }

        /// <summary>
        /// Private method to create a JToken with  Norbenor tags data that will be added to the ascp --tags option.
        /// </summary>
        /// <param name="xferId"> The UUID to assign to the transfer, if any</param>
        /// <param name="xferRetry"> If this is a transfer retry set this to a non-zero value.</param>
        /// <returns></returns>
        private JObject createNorbenorTags(Guid xferId, int xferRetry)
        {
            JObject norbenorTags = new JObject();
            // The id and retry count are added before the subclass tags are merged; validate()
            // rejects subclass tags that reuse these keys.
            norbenorTags.Add(XFER_ID_TAG, xferId.ToString());
            norbenorTags.Add(XFER_RETRY_TAG, xferRetry);

            //allow subclasses to add tags
            JObject extraNorbenorTags = appendToNorbenorTags();
            if (extraNorbenorTags != null)
            {
                norbenorTags.Merge(extraNorbenorTags);
            }

            return norbenorTags;
        }

        /// <summary>
        /// Can be overridden to embed tags in the ascp command.
        ///
        /// Tags must be a JSON object expressed as a JToken object.  That is, tags can be nested within tags, but the top level object must be an object and not just add scalar values if they are to be added to this SDK's internal tags object.  By this we mean it must look like { "array" : [0, 1, 2] } and not just be { [0, 1, 2] }.  A JToken is implicitly convertible to a JObject (but not everything that is a JToken is a JObject); therefore, from the parent class you may return a JToken but make sure it's a JObject and not something else.
        /// 
        /// See the various XferParams derived classes for more information on what tags that you can use in a subclass
        /// 
        /// </summary>
        /// <returns></returns>
        virtual protected JObject appendToNorbenorTags()
        {
            // Returning null adds no tags; buildCommand and validate both allow null.
            return null;
        }

        /// <summary>
        /// can be overridden to inject extended options.  This is only for internal use in derived classes.
        /// </summary>
        /// <returns></returns>
        virtual protected List<string> getExtendedOptions()
        {
            return null;
        }


        /// <summary>
        /// Validates the XferParams and throws a FaspManagerException if any member variables don't contain allowed values;
        /// </summary>
        protected internal void validate()
        {
            String errorMsg = "";
            // Checks run in order and only the first failing rule is reported, unless a tag check
            // below replaces the message.
            if (this.datagramSize < 0)
            {
                errorMsg = "Invalid datagramSize. Current value is " + this.datagramSize + ".  datagramSize must be positive.";
            }
            else if (this.datagramSize != 0 && (this.datagramSize < 296 || this.datagramSize > 10000))
            {
                errorMsg = "Invalid datagramSize. Current value is " + this.datagramSize + ".  datagramSize must be between 296 and 10000.";
            }
            else if (this.minimumRateKbps < 0)
            {
                errorMsg = "Invalid minimumRate. Current value is " + this.minimumRateKbps + ".  minimumRate must be positive.";
            }
            else if (this.targetRateKbps < 0)
            {
                errorMsg = "Invalid targetRate. Current value is " + this.targetRateKbps + ".  targetRate must be positive.";
            }
            else if (this.targetRateKbps < this.minimumRateKbps)
            {
                // Equal minimum and target rates are accepted; only a minimum above the target
                // fails.
                errorMsg = "minimumRate (" + this.minimumRateKbps + ") must be less than targetRate (" + this.targetRateKbps + ").";
            }
            else if (this.tcpPort < 1 || this.tcpPort > 65535)
            {
                errorMsg = "Invalid tcpPort value " + this.tcpPort + ".  tcpPort must be between 1 and 65535.";
            }
            else if (this.udpPort < 1 || this.udpPort > 65535)
            {
                errorMsg = "Invalid udpPort value " + this.udpPort + ".  udpPort must be between 1 and 65535.";
            }
            else if (this.autoDetectCapacity && (this.minimumRateKbps > 100 || this.targetRateKbps > 100))
            {
                errorMsg = "When autoDetectCapacity is turned on, minimumRateKbps and targetRateKbps are interpreted as " +
                                        "percentages of measured bandwidth. Specify values less than or equal to 100";
            }
            else if (this.retryTimeoutS < 0)
            {
                errorMsg = "Invalid retryTimeoutS value " + this.retryTimeoutS + ". retryTimeoutS must be positive.";
            }
            else if (this.excludePatterns.Count > 16)
            {
                errorMsg = "Maximum of 16 path exclusion patterns is allowed. Provided " + this.excludePatterns.Count + " patterns.";
            }
            else if (this.tags != null && this.tags.GetValue("norbenor") != null)
            {
                errorMsg = "User defined tags cannot use the reserved name \"norbenor\"";
            }

            // The subclass tag checks run even after an earlier error and overwrite its message.
            JObject tags = this.appendToNorbenorTags();
            if (tags != null)
            {
                if (tags.GetValue(XFER_ID_TAG) != null)
                {
                    errorMsg = XFER_ID_TAG + " is managed by the FaspManager SDK and cannot be overriden here. Use the appropriate startTransfer() instead.";
                }
                else if (tags.GetValue(XFER_RETRY_TAG) != null)
                {
                    errorMsg = XFER_RETRY_TAG + " is managed by the FaspManager SDK and cannot be overriden here. Use the appropriate startTransfer() instead.";
                }
            }


            if (errorMsg.Length > 0)
            {
                throw new FaspManagerException("XferParams Validation failed: " + errorMsg);
            }
        }
    }
}
