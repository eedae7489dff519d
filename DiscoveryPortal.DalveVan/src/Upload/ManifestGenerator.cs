/*
 * Builds an upload manifest and server receipt, fills in each upload container's destination and
 * credentials, and then tells the server that the upload is finished. Initialize must run first.
 * It fetches user data, builds the manifest and, except for local uploads, posts the manifest to
 * get the receipt whose FTP URL, upload path and extra properties Process reads. Process runs once
 * per container, works out its URI and records the container in the manifest's container list
 * under a shared lock. Complete then posts the whole manifest-and-receipt object to finalize.
 * Local uploads skip the receipt and finalize calls and write upload.json beside the source file
 * instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.DalveVan.Authentication;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Review;
using VELMELIA.Communicator;
using Newtonsoft.Json;
using valmeNix.Client.Uploader;

namespace DiscoveryPortal.DalveVan.Upload
{
    internal sealed class ManifestGenerator : IManifestProcessor
    {
        private readonly AuthenticationManager authenticationManager;
        private readonly CancellationToken cancellationToken;
        private readonly ReviewSettings settings;
        private readonly UploadSettings uploadSettings;

        private readonly JobDefinitionId jobDefinitionId;
        private readonly ICredentialRepository credentialManager;

        /// <summary>
        /// This one object is what Complete sends and what upload.json serializes, so Initialize
        /// must finish building it before any Process call reads the manifest or receipt.
        /// </summary>
        private readonly clsClientUploaderData uploadData = new clsClientUploaderData();

        /// <summary>
        /// Lock shared by the upload.json write and the container-list add in Process, so
        /// concurrent Process calls never run either step at the same time.
        /// </summary>
        private object stopMultiples = new object();
        public ManifestGenerator(ReviewSettings settings, UploadSettings uploadSettings, JobDefinitionId jobDefinitionId, ICredentialRepository credentialManager, CancellationToken cancellationToken)
        {
            this.settings = settings;
            this.uploadSettings = uploadSettings;
            authenticationManager = new AuthenticationManager(settings);
            this.jobDefinitionId = jobDefinitionId;
            this.credentialManager = credentialManager;
            this.cancellationToken = cancellationToken;
        }

        public async Task Complete()
        {
            // Cancellation is checked only here, before the finalize request; the token is not
            // passed to the request itself.
            cancellationToken.ThrowIfCancellationRequested();
            if (settings.UploadType == UploadType.Local)
            {
                return;
            }
            var query = new Dictionary<string, string>()
            {
                { "method", "post.finalize" }
            };
            // UriBuilder replaces any query already on AuthenticationUrl with
            // method=post.finalize; every server call in this class targets the same URL and
            // differs only by this method value.
            var uploadUri = new UriBuilder(settings.AuthenticationUrl)
            {
                Query = HttpUtil.ToQueryString(query)
            }.Uri;

            // ESIA Desktop targets send no Authorization header because the callback is null;
            // every other target adds the bearer access token from the upload credentials.
            var status = HttpUtil.ReadResponseBodyAsText(await HttpUtil.Post(uploadUri, uploadData, uploadSettings.UploadTarget == UploadTarget.EsiaDesktop ? null : request =>
            {
                request.Headers.Add("Authorization", $"Bearer {uploadSettings.Credentials.AccessToken }");
                return request;
            }));

            // Any body other than exactly ok, compared case-sensitively and including an empty
            // body, fails the whole upload.
            if (!status.Equals("ok"))
            {
                throw new Exception($"Failed to finalize Review upload, recieved unknown response \"{status}\"");
            }
        }

        public async Task Initialize()
        {
            clsClientUploaderUserData userData;
            // ESIA Desktop targets skip the server lookup and get an empty user-data object;
            // CreateManifest may then fill the email and name from the ESIA credentials.
            if (uploadSettings.UploadTarget != UploadTarget.EsiaDesktop)
            {
                userData = await GetUserData();
            }
            else
            {
                userData = new clsClientUploaderUserData();
            }


            uploadData.manifest = CreateManifest(uploadSettings, userData);
            if (settings.UploadType != UploadType.Local)
            {
                // The receipt request posts the finished manifest, so CreateManifest must run
                // before this call.
                uploadData.receipt = await CreateReciptAsync(uploadData.manifest);
            }

            // This runs after the receipt request, so the container file name set here was not in
            // the manifest the server received when creating the receipt.
            InitializeFileInfo(uploadData.manifest);
        }

        public Task<UploadContainer> Process(UploadContainer input)
        {
            // Local base path: the source file's directory when that file exists, otherwise the
            // archive path itself.
            string uploadFilePath = FileUtils.Exists(input.SourceFilePath) ? PathUtils.GetDirectoryName(input.SourceFilePath): input.ArchivePath.FullPath;
            // Non-local uploads start from the FTP URL in the receipt that Initialize returned.
            string baseUploadUri = settings.UploadType == UploadType.Local
                                  ? uploadFilePath
                                  : uploadData.receipt.FtpURL;

            // A configured UploadDestination overrides both the local path and the receipt's FTP
            // URL when it is an address; the default "FTP" is none.
            var uploadUri = Uri.TryCreate(settings.UploadDestination, UriKind.Absolute, out var destination)
                ? destination
                : new Uri(baseUploadUri);

            if (settings.UploadType == UploadType.Ftp)
            {
                // Appends, in order, _ImportsBeta when the user is in beta mode (empty otherwise),
                // the manifest user name, and the receipt upload path with leading and trailing
                // slashes removed; for example an upload path of /123/ contributes 123.
                var path = new DirectoryPath(uploadUri.LocalPath).CombineDirectory(
                    uploadUri.LocalPath,
                    uploadData.manifest.bBetaMode ? "_ImportsBeta" : string.Empty,
                    uploadData.manifest.userName,
                    uploadData.receipt.uploadPath.Trim(new char[] { '/' }));
                uploadUri = new Uri(uploadUri, path.FullPath);
            }
            else if (settings.UploadType == UploadType.Smb)
            {
                // Same segments as the FTP branch; SmbUploader later uses this URI's LocalPath as
                // the output directory it creates and writes into.
                var path = new DirectoryPath(uploadUri.LocalPath).CombineDirectory(
                    uploadUri.LocalPath,
                    uploadData.manifest.bBetaMode ? "_ImportsBeta" : "",
                    uploadData.manifest.userName,
                    uploadData.receipt.uploadPath.Trim(new char[] { '/' }));
                uploadUri = new Uri(uploadUri, path.FullPath);
            }
            else if (settings.UploadType == UploadType.Local)
            {
                // Only local uploads write upload.json; the lock keeps concurrent calls from
                // writing the file at the same time.
                lock(stopMultiples)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(input.SourceFilePath) && FileUtils.Exists(input.SourceFilePath))
                        {
                            var uploadJsonPath = PathUtils.GetDirectory(input.SourceFilePath).ToFile("upload.json");
                            // The serialized uploadData is written before this container is added
                            // to the list below, so it holds only the containers recorded by
                            // earlier calls.
                            FileUtils.WriteAllText(uploadJsonPath.FullPath, Newtonsoft.Json.JsonConvert.SerializeObject(uploadData));
                        }
                    }
                    catch(Exception ex)
                    {
                        throw new Exception("Failed to generate upload.json : " + ex.Message);
                    }
                }
            }
            else
            {
                // Other upload types append the trimmed upload path to the full URI text, and
                // because that string is absolute the Uri constructor uses it as is: a base ending
                // in /root with upload path /job/ gives .../root/job.
                uploadUri = new Uri(uploadUri, $"{uploadUri}/{uploadData.receipt.uploadPath.Trim(new char[] { '/' })}");
            }

            // Process runs for several containers at once and the list is not thread-safe.
            lock (stopMultiples) uploadData.manifest.uploadContainers.Add(new clsUploadContainer(input.ArchivePath.FullPath, input.CompressedBytes));
            // The with expression copies the record, leaving the caller's input untouched; FTP
            // credentials come from the receipt's ftp-username and ftp-password entries and become
            // empty strings when an entry is null or the property map is empty.
            return Task.FromResult(input with
            {
                UploadUri = uploadUri,
                UserName = uploadData.receipt.AdditionalProperties.Count > 0 ? (uploadData.receipt.AdditionalProperties["ftp-username"] ?? "" ) : "",
                Password = uploadData.receipt.AdditionalProperties.Count > 0 ? (uploadData.receipt.AdditionalProperties["ftp-password"] ?? "" ) : ""
            });
        }

        /// <summary>
        /// Here settings is the UploadSettings parameter, which hides the ReviewSettings field of
        /// the same name; each enum maps to a fixed string, and an unmapped value throws
        /// NotSupportedException before anything is sent.
        /// </summary>
        private clsClientUploaderManifest CreateManifest(UploadSettings settings, clsClientUploaderUserData userData)
        {
            clsClientUploaderManifest manifest = new clsClientUploaderManifest()
            {
                SourceApplication = settings.UploadSource switch
                {
                    UploadSource.ESIA => "ESI Analyst",
                    UploadSource.Explore => nameof(UploadSource.Explore),
                    UploadSource.IXVARO => nameof(UploadSource.IXVARO),
                    UploadSource.Concordance => nameof(UploadSource.Concordance),
                    UploadSource.NativeFiles => "Native files",
                    UploadSource.LoadFiles => "Load Files",
                    UploadSource.CloudConnectorM365 => nameof(UploadSource.CloudConnectorM365),
                    UploadSource.CloudConnectorPurview => nameof(UploadSource.CloudConnectorPurview),
                    _ => throw new NotSupportedException($"{settings.UploadSource} is not a supported upload source")
                },
                TargetApplication = settings.UploadTarget switch
                {
                    UploadTarget.EsiaDesktop => "ESIA Desktop",
                    UploadTarget.Review => "Review",
                    UploadTarget.CloudExplore => nameof(UploadTarget.CloudExplore),
                    _ => throw new NotSupportedException($"{settings.UploadTarget} is not a supported upload source")
                },
                UploadDataType = settings.UploadDataType switch
                {
                    UploadDataType.Native => "Native",
                    UploadDataType.LoadReady => "LoadReady",
                    UploadDataType.LoadReadyAutoProcessing => "LoadReadyAutoProcessing",
                    UploadDataType.QuaroVikLoadFile => "QuaroVikLoadFile",
                    UploadDataType.CloudConnectorM365 => nameof(UploadDataType.CloudConnectorM365),
                    UploadDataType.CloudConnectorPurview => nameof(UploadDataType.CloudConnectorPurview),
                    _ => throw new NotSupportedException($"{settings.UploadDataType} is not a supported upload data type")
                },
                CloudExploreCaseName = settings.CloudExploreCaseName,
                userEmailAddress = userData.email,
                userID = userData.userID,
                userName = userData.userName,
                phoneNumber = userData.phone,
                contactType = clsClientUploaderContactType.UNDEFINED
            };
            // Native-file uploads to ESIA Desktop carry the ESIA credentials in the manifest's
            // extra properties and use the ESIA user name as both email and user name, replacing
            // the empty user data that Initialize supplies for this target.
            if(uploadSettings.UploadSource == UploadSource.NativeFiles && uploadSettings.UploadTarget == UploadTarget.EsiaDesktop)
            {
                manifest.AdditionalProperties.Add("esia_domain", settings.EsiaCredentials.Domain.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? settings.EsiaCredentials.Domain.Substring("https://".Length) : settings.EsiaCredentials.Domain);
                manifest.AdditionalProperties.Add("esia_sid", settings.EsiaCredentials.Sid);
                manifest.AdditionalProperties.Add("esia_token", settings.EsiaCredentials.Token);
                manifest.AdditionalProperties.Add("esia_upload", "true");
                manifest.AdditionalProperties.Add("esia_username", settings.EsiaCredentials.Username);
                manifest.userEmailAddress = settings.EsiaCredentials.Username;
                manifest.userName = settings.EsiaCredentials.Username;
            }
            (int projectId, string projectName) = GetProjectInfo(settings.Project);
            // Every case copies the same id and name and differs only in projectType; an unlisted
            // type throws.
            switch (settings.ProjectType)
            {
                case UploadProjectType.New:
                    manifest.projectID = projectId;
                    manifest.projectName = projectName;
                    manifest.projectType = clsClientUploaderProjectType.NEW_PROJECT;
                    break;
                case UploadProjectType.Existing:
                    manifest.projectID = projectId;
                    manifest.projectName = projectName;
                    manifest.projectType = clsClientUploaderProjectType.EXISTING_PROJECT;
                    break;
                case UploadProjectType.Contact:
                    manifest.projectID = projectId;
                    manifest.projectName = projectName;
                    manifest.projectType = clsClientUploaderProjectType.CONTACT_PM;
                    break;
                case UploadProjectType.AutoSlack:
                    manifest.projectID = projectId;
                    manifest.projectName = projectName;
                    manifest.projectType = clsClientUploaderProjectType.ESIA_SLACK;
                    break;
                case UploadProjectType.AutoLoadFile:
                    manifest.projectID = projectId;
                    manifest.projectName = projectName;
                    manifest.projectType = clsClientUploaderProjectType.LOAD_FILES;
                    break;
                case UploadProjectType.AutoUfdr:
                    manifest.projectID = projectId;
                    manifest.projectName = projectName;
                    manifest.projectType = clsClientUploaderProjectType.LOAD_UFDR;
                    break;
                case UploadProjectType.AutoQuaroVikUfdr:
                    manifest.projectID = projectId;
                    manifest.projectName = projectName;
                    manifest.projectType = clsClientUploaderProjectType.QUAROVIK_UFDR;
                    break;
                case UploadProjectType.AutoQuaroVikSlack:
                    manifest.projectID = projectId;
                    manifest.projectName = projectName;
                    manifest.projectType = clsClientUploaderProjectType.QUAROVIK_SLACK;
                    break;
                case UploadProjectType.AutoQuaroVikLoadFile:
                    manifest.projectID = projectId;
                    manifest.projectName = projectName;
                    manifest.projectType = clsClientUploaderProjectType.QUAROVIK_LOAD_FILE;
                    break;
                case UploadProjectType.CloudConnectorM365:
                    manifest.projectID = projectId;
                    manifest.projectName = projectName;
                    manifest.projectType = clsClientUploaderProjectType.CLOUD_CONNECTOR_M365;
                    break;
                case UploadProjectType.CloudConnectorPurview:
                    manifest.projectID = projectId;
                    manifest.projectName = projectName;
                    manifest.projectType = clsClientUploaderProjectType.CLOUD_CONNECTOR_PURVIEW;
                    break;
                default:
                    throw new NotSupportedException("Project type is unsupported");
            }
            // Beta mode set here also decides whether Process inserts the _ImportsBeta folder into
            // FTP and SMB paths.
            manifest.bBetaMode = userData.BetaMode;
            manifest.targetTimeZone = settings.TimeZone.Id;
            manifest.uploadName = settings.UploadName;
            manifest.uploadNotes = settings.Notes;
            manifest.uploadType = clsClientUploaderUploadType.EXPORT;
            manifest.custodianName = settings.CustodianName;
            // Reading the password file can throw, which aborts Initialize before any receipt is
            // requested.
            manifest.passwordList = ReadPasswordList(settings.PasswordFile);
            return manifest;
        }

        /// <summary>
        /// A null or empty path means no passwords; an existing file gives one entry per line,
        /// blank lines included; a path that does not exist throws.
        /// </summary>
        private List<string> ReadPasswordList(string passwordFile)
        {
            if (string.IsNullOrEmpty(passwordFile))
            {
                return new List<string>();
            }
            if (File.Exists(passwordFile))
            {
                return File.ReadAllLines(passwordFile).ToList();
            }
            else
            {
                throw new Exception("Failed to access the provided password file");
            }
        }

        /// <summary>
        /// Sends the running assembly's version in the query and authenticates with the bearer
        /// access token; Initialize calls it only for targets other than ESIA Desktop.
        /// </summary>
        private async Task<clsClientUploaderUserData> GetUserData()
        {
            var query = new Dictionary<string, string>()
            {
                { "method", "get.userdata" },
                { "version", Assembly.GetExecutingAssembly().GetName().Version.ToString() }
            };

            var userDataUri = new UriBuilder(settings.AuthenticationUrl)
            {
                Query = HttpUtil.ToQueryString(query)
            }.Uri;

            return await HttpUtil.Get<clsClientUploaderUserData>(userDataUri, request =>
            {
                request.Headers.Add("Authorization", $"Bearer {uploadSettings.Credentials.AccessToken }");
                return request;
            });
        }

        /// <summary>
        /// Posts the manifest and deserializes the reply as the receipt; like Complete, it omits
        /// the Authorization header for ESIA Desktop targets.
        /// </summary>
        private async Task<clsClientUploaderReceipt> CreateReciptAsync(clsClientUploaderManifest manifest)
        {
            var query = new Dictionary<string, string>()
            {
                { "method", "post.createreceipt" }
            };

            var uri = new UriBuilder(settings.AuthenticationUrl)
            {
                Query = HttpUtil.ToQueryString(query)
            }.Uri;
            return await HttpUtil.Post<clsClientUploaderReceipt, clsClientUploaderManifest>(uri, manifest, uploadSettings.UploadTarget != UploadTarget.EsiaDesktop ? request =>
            {
                request.Headers.Add("Authorization", $"Bearer {uploadSettings.Credentials.AccessToken }");
                return request;
            } : null);
        }

        /// <summary>
        /// A null project gives (-1, ""); otherwise a null Id keeps -1 and a null Name keeps the
        /// empty string, so a project with only a name still yields id -1.
        /// </summary>
        private (int id, string name) GetProjectInfo(DiscoveryPortal.Domain.Review.Project project)
        {
            int projectId = -1;
            string projectName = "";
            if (project == null)
            {
                return (projectId, projectName);
            }
            if (project.Id != null)
            {
                projectId = (int)project.Id;
            }

            if (project.Name != null)
            {
                projectName = project.Name;
            }

            return (projectId, projectName);
        }

        /// <summary>
        /// Every manifest gets this fixed container file name and an empty client path, whatever
        /// the upload type.
        /// </summary>
        private void InitializeFileInfo(clsClientUploaderManifest manifest)
        {
            manifest.containerFilename = "ValmeNix Upload.zip";
            manifest.clientContainerPath = string.Empty;
        }

    }
}
