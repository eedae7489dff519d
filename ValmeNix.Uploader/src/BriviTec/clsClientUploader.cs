/*
 * Drives a client-side upload job. It logs a user in over HTTP, can compress a local folder into
 * zip containers, asks the server for a receipt, sends each container to an FTP server with resume
 * support, and finally posts the whole job back to the server. Every step shares the single
 * uploadData object, which holds the manifest, the logged-in user data and the receipt. That
 * object is written to a per-user JSON resume file before the transfer starts. Callers must call
 * login first, because it sets both the user data and the resume file path, then fill in manifest
 * and call _StartUpload, or ResumeUpload when the resume event fires. Compression and upload run
 * on two BackgroundWorker instances chained through their completion handlers, and results reach
 * the caller only through the public events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

using Newtonsoft.Json;
using valmeNix;
using valmeNix.Client.Uploader;

namespace BriviTec
{
    public class clsClientUploader
    {
        /// <summary>
        /// Held by reference, so the UploadUriHandler setter writes into this shared settings
        /// object and every other holder of it sees the change.
        /// </summary>
        private readonly clsClientUploaderSettings m_settings;
        private bool m_Pause;
        /// <summary>
        /// Several of these events are raised from DoWork code on a thread-pool thread: compression
        /// start and progress, upload started and upload complete. Handlers that touch a UI must
        /// marshal to it themselves. Upload progress instead arrives through ReportProgress.
        /// </summary>
        public delegate void FinishedLoginHandler(object sender, clsClientUploaderUserData UserData);
        public event FinishedLoginHandler OnFinishedLoginEvent;

        public delegate void ResumeUploadHandler(object sender);
        public event ResumeUploadHandler OnResumeUploadinEvent;
        
        public delegate void StartLoginHandler(object sender);
        public event StartLoginHandler OnStartLoginEvent;

        public delegate void SystemMessageHandler(object sender, string message);
        public event SystemMessageHandler OnSystemMessageEvent;

        public delegate void CompressionProgressHandler(progressEventArgs e);
        public event CompressionProgressHandler OnCompressionProgressEvent;

        public delegate void CompressionCompleteHandler();
        public event CompressionCompleteHandler OnCompressionCompleteEvent;

        public delegate void FileCopyStartedHandler(object sender);
        public event FileCopyStartedHandler OnFileCoptStartedEvent;

        public delegate void FileCopyCompleteHandler();
        public event FileCopyCompleteHandler OnFileCopyCompleteEvent;

        public delegate void UploadCompleteHandler();
        public event UploadCompleteHandler OnUploadCompleteEvent;

        public delegate void UploadProgressHandler(ProgressChangedEventArgs e);
        public event UploadProgressHandler OnUploadProgressEvent;

        public delegate void UploadStartedHandler(object sender);
        public event UploadStartedHandler OnUploadStartedEvent;

        public delegate void StartCompressionHandler();
        public event StartCompressionHandler OnStartCompressionEvent;

        /// <summary>
        /// Runs the folder zipping; its completion handler chains into startUpload.
        /// </summary>
        BackgroundWorker backgroundWorkerCompression = new BackgroundWorker();
        /// <summary>
        /// Runs UploadData; its completion handler cleans up temp zips and posts the finished call.
        /// </summary>
        BackgroundWorker backgroundWorkerUpload = new BackgroundWorker();
        /// <summary>
        /// The trimmed login password: it is hashed for the HTTP auth call but passed as-is in the
        /// FTP credentials.
        /// </summary>
        string m_password = "";
        List<string> m_supportedTimeZones = new List<string>();
        string m_userName = "";
        string ResumeDataFileName = "";
        /// <summary>
        /// One object carries the manifest, the user data and the receipt through every step.
        /// ResumeUpload replaces it wholesale, and both workers receive this same reference as
        /// their argument.
        /// </summary>
        clsClientUploaderData uploadData = new clsClientUploaderData();


        public clsClientUploader(clsClientUploaderSettings settings)
        {
            this.m_settings = settings;
            // This only affects the initial uploadData; after ResumeUpload the beta flag comes
            // from the saved file instead.
            if(m_settings.bDefaultBetaMode)
            {
                uploadData.manifest.bBetaMode = true;
            }

            loadTimeZones();
            // WorkerReportsProgress must be true on both workers, or the ReportProgress calls in
            // compressionProgress and UploadData throw InvalidOperationException.
            this.backgroundWorkerCompression.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerCompression_DoWork);
            this.backgroundWorkerCompression.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerCompression_RunWorkerCompleted);
            this.backgroundWorkerCompression.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorkerCompression_ProgressChanged);
            this.backgroundWorkerCompression.WorkerReportsProgress = true;

            this.backgroundWorkerUpload.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerUpload_DoWork);
            this.backgroundWorkerUpload.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorkerUpload_ProgressChanged);
            this.backgroundWorkerUpload.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerUpload_RunWorkerCompleted);
            this.backgroundWorkerUpload.WorkerReportsProgress = true;

            

            // The callback is added to the static ServicePointManager, so it applies process-wide
            // to every HTTPS request and every FTP request with SSL enabled. It accepts a server
            // certificate only when the policy check found no errors. Each new instance adds one
            // more delegate.
            ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) =>
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };


        }



        #region Properties

        /// <summary>
        /// Returns the live manifest, which callers fill in (upload type, paths, project data)
        /// before _StartUpload. After ResumeUpload it is a different object, so callers should not
        /// cache it.
        /// </summary>
        public clsClientUploaderManifest manifest
        {
            get { return uploadData.manifest; }
        }
        public clsClientUploaderSettings Settings
        {
            get { return m_settings; }
        }
        /// <summary>
        /// Filled once by loadTimeZones in the constructor.
        /// </summary>
        public List<string> supportedTimeZones
        {
            get { return m_supportedTimeZones; }
        }
        public string UploadUriHandler
        {
            get { return this.m_settings.UploadUriHandler; }
            set { this.m_settings.UploadUriHandler = value; }
        }
        /// <summary>
        /// Null after a login whose request or response parsing failed.
        /// </summary>
        public clsClientUploaderUserData userData
        {
            get { return uploadData.userData; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Any old resume file is deleted first because startUpload writes a fresh one from memory.
        /// On the resume path, ResumeUpload has already loaded that file into uploadData, so
        /// nothing is lost. An upload type matching no case does nothing.
        /// </summary>
        public void _StartUpload()
        {
            if (File.Exists(ResumeDataFileName))
            {
                //we are starting a new upload, so delete saved data file.
                File.Delete(ResumeDataFileName);
            }

            switch (uploadData.manifest.uploadType)
            {
                // The containers must already be in the manifest with their byte counts, since
                // UploadData sends exactly that list.
                case clsClientUploaderUploadType.FILE:
                    {
                        //since the client will only upload one file, and that file path is uploadData.manifest.clientContainerPath,
                        //there is nothing for us to do now except upload the data
                        startUpload();
                        break;
                    }
                case clsClientUploaderUploadType.SCAN:
                    {
                        //a list of file names was provided instead of a single file or a folder


                        uploadData.manifest.containerFilename = "ValmeNix Upload.zip";
                        // This is plain string concatenation, so TempWorkingFolder must end with a
                        // path separator. The same holds in the FOLDER branch.
                        uploadData.manifest.clientContainerPath = m_settings.TempWorkingFolder + uploadData.manifest.containerFilename;

                        // FileInfo.Length throws FileNotFoundException when the zip is absent, so
                        // this branch expects the container to be prepared at that path already.
                        FileInfo f = new FileInfo(uploadData.manifest.clientContainerPath);
                        uploadData.manifest.uploadContainers.Clear();
                        uploadData.manifest.uploadContainers.Add(new clsUploadContainer(uploadData.manifest.clientContainerPath, f.Length));

                        startUpload();
                        break;
                    }
                case clsClientUploaderUploadType.FOLDER:
                    {
                        //a folder path was given, so we need to zip it up and save it to upload it.


                        //check if we are resuming, if so, skip the compression part
                        if (uploadData.manifest.bResume && File.Exists(uploadData.manifest.clientContainerPath))
                            //compressed upload container file was found, so we do not need to rescan and recompress.
                            startUpload();
                        else
                        {
                            uploadData.manifest.containerFilename = "ValmeNix Upload.zip";
                            uploadData.manifest.clientContainerPath = m_settings.TempWorkingFolder + uploadData.manifest.containerFilename;

                            //now start compressing the local upload folder
                            backgroundWorkerCompression.RunWorkerAsync(uploadData);
                        }

                        break;
                    }
            }

        }

        /// <summary>
        /// A synchronous GET on the caller's thread. It returns true only when the body is "true"
        /// in any letter case; any other body gives false. A non-success HTTP status surfaces as a
        /// WebException from GetResponse.
        /// </summary>
        public bool bDoesProjectNameAlreadyExist(string ProjectName)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_settings.UploadUriHandler + "?method=namecheck" +
                    "&projectname=" + Uri.EscapeDataString(ProjectName.Trim()));

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
            if (responseString.ToLower() == "true")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Subscribed to the zip library's progress event, so it runs on the compression worker
        /// thread. It raises the public event directly there and also forwards through
        /// ReportProgress, whose handler does nothing.
        /// </summary>
        public void compressionProgress(object sender, progressEventArgs e)
        {
            //send the file copy progress event
            RaiseOnCompressionProgressEvent(e);

            backgroundWorkerCompression.ReportProgress(e.percentComplete, e);
        }

        /// <summary>
        /// Recursively adds the lengths of all files in the folder and every subfolder; an empty
        /// folder gives 0. Access errors from GetFiles or GetDirectories propagate to the caller.
        /// </summary>
        public double DirSize(DirectoryInfo d)
        {
            double Size = 0;
            // Add file sizes.
            FileInfo[] fis = d.GetFiles();
            foreach (FileInfo fi in fis)
            {
                Size += fi.Length;
            }
            // Add subdirectory sizes.
            DirectoryInfo[] dis = d.GetDirectories();
            foreach (DirectoryInfo di in dis)
            {
                Size += DirSize(di);
            }
            return (Size);
        }


        /// <summary>
        /// returns list of the used upload folder names for the given project id
        /// </summary>
        /// <param name="projectID"></param>
        /// <returns></returns>
        public List<string> getListOfUsedUploadNames(int projectID)
        {
            // A synchronous GET whose body must be a JSON array of strings; it is deserialized
            // straight into the returned list.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_settings.UploadUriHandler + "?method=uploadNames" +
                    "&projectid=" + uploadData.manifest.projectID.ToString());

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
           return JsonConvert.DeserializeObject<List<string>>(responseString);
        }



        /// <summary>
        /// An alternative to FTP that copies FILE-type containers into a local folder synchronously
        /// on the caller's thread. The receipt is fetched only for a new job, because on resume it
        /// came from the saved file. For other upload types only the receipt step runs.
        /// </summary>
        public void localFileUpload(string FolderToCopyTo)
        {
            if (File.Exists(ResumeDataFileName))
            {
                //we are starting a new upload, so delete saved data file.
                File.Delete(ResumeDataFileName);
            }

            //check to see if this is a new login, or are we resuming.  
            //if we are resuming, then we already have the receipt information we need to upload to the local managed files folder.
            //No need to call the API server for that information
            if (!uploadData.manifest.bResume)
            {
                this.uploadData.receipt = getReceipt(this.uploadData.manifest);
            }

            if (uploadData.manifest.uploadType == clsClientUploaderUploadType.FILE)
            {
                //send the file upload started event
                RaiseOnFileCopyStartedEvent();

                foreach (clsUploadContainer c in this.uploadData.manifest.uploadContainers)
                {
                    // Builds the relative target as user name + uploadPath with forward slashes
                    // turned into backslashes. User "u1" and uploadPath "/p/7/" give "u1\p\7\",
                    // and the file name is then appended.
                    string destinationPath = m_userName +
                        uploadData.receipt.uploadPath.Replace("/", "\\");

                    // File.Copy without overwrite throws IOException if the target exists, and it
                    // does not create missing directories. GetPathInsideFolder throws when the
                    // combined path leaves FolderToCopyTo.
                    File.Copy(c.fileName, GetPathInsideFolder(FolderToCopyTo, destinationPath + Path.GetFileName(c.fileName)));
                }

                // Posts the job to the server once all copies are done; the resume file is removed
                // only if the server answers "ok".
                finished(uploadData);

                RaiseOnFileCopyCompleteEvent();
            }
        }

        /// <summary>
        /// Returns immediately. The auth call runs on a new BackgroundWorker, and the outcome
        /// arrives through OnFinishedLoginEvent, with null meaning failure.
        /// </summary>
        public void login(string userName, string password)
        {
            this.m_userName = userName.Trim();
            this.m_password = password.Trim();

            try
            {
                BackgroundWorker bw = new BackgroundWorker();

                bw.DoWork += (sender, args) =>
                {
                    // The user name is URL-escaped, the password travels only as the clsHash
                    // sha256 hash, and the executing assembly version is appended for the server.
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_settings.UploadUriHandler + "?method=auth" +
                        "&username=" + Uri.EscapeDataString(m_userName) +
                        "&password=" + clsHash.GetHash(m_password, clsHash.HashType.sha256) +
                        "&version=" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);

                    try
                    {
                        HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                        Console.WriteLine("request.GetResponse");
                        var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
                        Console.WriteLine("ReadToEnd");
                        uploadData.userData = JsonConvert.DeserializeObject<clsClientUploaderUserData>(responseString);
                    }
                    catch (Exception ex)
                    {
                        // On any request or parse failure, a system message with null text is
                        // raised and userData is cleared, so the completion handler reports a
                        // failed login.
                        RaiseOnSystemMessageEvent(null);
                        uploadData.userData = null;
                        return;
                    }

                     
                    // A non-empty userMsg is forwarded as a system message. Whether login
                    // succeeded is decided later by bValidLogin.
                    if (uploadData.userData.userMsg.Length > 0)
                    {
                        //login failure, system message provided to show why
                        RaiseOnSystemMessageEvent(uploadData.userData.userMsg);
                    }
                    // Set here on the worker thread and again in the completion handler, both from
                    // the same userID.
                    ResumeDataFileName = m_settings.StorageFolder + "\\upload-" + uploadData.userData.userID + ".json";
                };

                bw.RunWorkerCompleted += (sender, args) =>
                {
                    // Success needs no worker error, non-null user data and bValidLogin. The user
                    // details are copied into the manifest so they reach the server with the
                    // receipt and finished requests.
                    if (args.Error == null && uploadData.userData != null && uploadData.userData.bValidLogin)
                    {
                        uploadData.manifest.userID = uploadData.userData.userID;
                        uploadData.manifest.userName = uploadData.userData.userName;
                        uploadData.manifest.userEmailAddress = uploadData.userData.email;
                        uploadData.manifest.phoneNumber = uploadData.userData.phone;


                        //send the login complete event
                        RaiseOnFinishedLoginEvent(uploadData.userData);

                        // set the Resume Upload file path
                        ResumeDataFileName = m_settings.StorageFolder + "\\upload-" + uploadData.userData.userID + ".json";

                        //check for last upload data resume file
                        if (File.Exists(ResumeDataFileName))
                        {
                            // The resume event fires only when an earlier unfinished job left a
                            // file for this user. The caller decides whether to call ResumeUpload.
                            RaiseResumeUploadEvent();
                        }

                    }
                    else
                    {
                        //send the login failed event
                        RaiseOnFinishedLoginEvent(null);
                    }
                    
                };

                bw.RunWorkerAsync(null);


                



            }
            catch (Exception ex)
            {
            }


        }
        /// <summary>
        /// Replaces uploadData with the saved job and marks it as a resume, so getReceipt is
        /// skipped and FOLDER compression is skipped if the zip is still there. A missing file
        /// throws FileNotFoundException. _StartUpload then deletes the file and startUpload
        /// rewrites it.
        /// </summary>
        public void ResumeUpload()
        {
            //load resume file as client data
            uploadData = JsonConvert.DeserializeObject<clsClientUploaderData>(File.ReadAllText(ResumeDataFileName));
            uploadData.manifest.bResume = true;

            //kickoff the upload process
            _StartUpload();
        }

        private void AppLog(string message)
        {

        }

        /// <summary>
        /// Resolves both paths and requires the result to start with the base. For base "C:\Out",
        /// "a\x.zip" gives "C:\Out\a\x.zip", but "..\x.zip" resolves to "C:\x.zip" and throws. The
        /// appended separator stops "C:\Out2\x" from passing for base "C:\Out".
        /// </summary>
        private static string GetPathInsideFolder(string baseFolder, string relativePath)
        {
            string fullBase = Path.GetFullPath(baseFolder + "\\");
            string fullPath = Path.GetFullPath(fullBase + relativePath);
            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Destination path is outside the target folder.");
            return fullPath;
        }

        /// <summary>
        /// Runs on a pool thread. e.Argument is the same object as uploadData, so changes here are
        /// visible to the rest of the class.
        /// </summary>
        private void backgroundWorkerCompression_DoWork(object sender, DoWorkEventArgs e)
        {
            //send the compression started event
            RaiseOnStartCompressionEvent();

            clsClientUploaderData data = (clsClientUploaderData)e.Argument;
            clsSharpZipLib ziplib = new clsSharpZipLib();
            ziplib.progress += new progressEventHandler(compressionProgress);
            ziplib.newZipEvent += new newZipEventHandler(ziplib_newZipEvent);
            ziplib.CloseZipEvent += new closeZipEventHandler(ziplib_CloseZipEvent);



            //clean up and remove any temp files and create temp working folder if it is missing
            if (!Directory.Exists(m_settings.TempWorkingFolder))
                Directory.CreateDirectory(m_settings.TempWorkingFolder);
            else
            {
                // Leftover zip files from an earlier run are deleted so they cannot mix with the
                // new containers; only files matching *.zip are removed.
                string[] zipChunks = Directory.GetFiles(m_settings.TempWorkingFolder, "*.zip");
                foreach (string f in zipChunks)
                    File.Delete(f);
            }

            //clear the upload container from the manifest
            data.manifest.uploadContainers.Clear();

            //capture creation date of the files and folders
            ziplib.bCaptureCreationDate = true;
            // uploadContainers was just emptied. ziplib_CloseZipEvent refills it with one entry,
            // with its byte count, for each zip file closed during zipFolder.
            try
            {
                //start the compression
                ziplib.zipFolder(data.manifest.clientfolderPath, data.manifest.clientContainerPath, null, true, 1024L * 1024L * 1024L);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message); //something wrong with the local upload folder, or container zip file name
                // Rethrowing puts the error into RunWorkerCompleted's e.Error, which reports the
                // message and stops the chain before any upload.
                throw;
            }
        }

        private void backgroundWorkerCompression_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// On error, only a system message is raised. Otherwise the completion event fires and
        /// startUpload runs on this handler's thread, including its synchronous receipt request.
        /// </summary>
        private void backgroundWorkerCompression_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                RaiseOnSystemMessageEvent(e.Error.Message);
                return;
            }
            FileInfo f = new FileInfo(uploadData.manifest.clientContainerPath);

            //send the compression complete event
            RaiseOnCompressionCompleteEvent();


            startUpload();
        }

        /// <summary>
        /// Runs on a pool thread, starting UploadData with a retry count of 0.
        /// </summary>
        private void backgroundWorkerUpload_DoWork(object sender, DoWorkEventArgs e)
        {
            //send the upload started event
            RaiseOnUploadStartedEvent();

            UploadData(ref sender, ref e, 0);
        }

        private void backgroundWorkerUpload_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The userState carried in e is the private UploadProgressChangedEventArgs, so outside
            // handlers receive it only as an object.
            RaiseOnUploadProgressEvent(e);
        }

        private void backgroundWorkerUpload_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // After a cancel or error, the method returns before finished is called, so the resume
            // file stays on disk and the next login offers to resume.
            if (e.Cancelled || e.Error != null)
            {
                RaiseOnSystemMessageEvent(e.Cancelled ? "Upload canceled" : e.Error.Message);
                return;
            }

            // Only FOLDER jobs create temp zips, so only they clean up before posting finished.
            if (uploadData.manifest.uploadType == clsClientUploaderUploadType.FOLDER)
            {
                //clean-up, remove leftover zip files
                string[] zipChunks = Directory.GetFiles(m_settings.TempWorkingFolder, "*.zip");
                foreach (string f in zipChunks)
                    File.Delete(f);
            }

            finished(uploadData);
        }
        /// <summary>
        /// Posts the whole job (manifest, user data, receipt) as JSON. Only an exact "ok" body
        /// counts as success and removes the resume file; any other answer leaves it for a later
        /// resume.
        /// </summary>
        private bool finished(clsClientUploaderData data)
        {
            string received = "";
            bool bReturn = false;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_settings.UploadUriHandler + "?method=finished");
            request.ContentType = "text/json";
            request.Method = "POST";

            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {

                string jData = JsonConvert.SerializeObject(data);
                streamWriter.Write(jData);
                streamWriter.Flush();
                // The request stream is closed before GetResponse because HttpWebRequest sends the
                // body only once that stream is closed.
                streamWriter.Close();

                using (var streamReader = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    received = streamReader.ReadToEnd();
                }
            }

            if (received == "ok")
            {
                bReturn = true;

                //clean-up
                if (File.Exists(this.ResumeDataFileName))
                {
                    File.Delete(this.ResumeDataFileName);
                }
            }


            return bReturn;


        }
        /// <summary>
        /// Posts the manifest as JSON with a 200000 ms (200 s) timeout and deserializes the reply.
        /// The receipt's FtpURL and uploadPath later build the FTP targets.
        /// </summary>
        private clsClientUploaderReceipt getReceipt(clsClientUploaderManifest manifest)
        {
            string received = "";

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_settings.UploadUriHandler + "?method=receipt");
            request.ContentType = "text/json";
            request.Method = "POST";
            request.Timeout = 200000;

            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {

                string jData = JsonConvert.SerializeObject(manifest);
                streamWriter.Write(jData);
                streamWriter.Flush();
                streamWriter.Close();

                using (var streamReader = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    received = streamReader.ReadToEnd();
                }
            }

            return JsonConvert.DeserializeObject<clsClientUploaderReceipt>(received);

        }

        /// <summary>
        /// A progress snapshot passed as userState. One instance per UploadData call is reused for
        /// every report, so handlers see the same object mutate. StartTime is taken at
        /// construction, so each retry restarts the clock.
        /// </summary>
        private class UploadProgressChangedEventArgs
        {
            public string currentStep = "";
            public double BytesUploaded = 0;
            public int percent = 0;
            public DateTime StartTime = DateTime.Now;
            double m_FileSizeBytes;
            public double AvgBytesPerSecond
            {
                get
                {
                    // Returns 0 until the first bytes are counted, so the elapsed time is never
                    // used before any data has moved.
                    if (BytesUploaded > 0)
                    {
                        double Seconds = ElapsedTime.TotalSeconds;
                        return BytesUploadedKB / Seconds;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            public float BytesUploadedGigs
            {
                get { return (float)BytesUploaded / (1024 * 1024 * 1024); }
            }
            public double BytesUploadedKB
            {
                get { return BytesUploaded / 1024; }
            }
            public float BytesUploadedMegs
            {
                get { return (float)BytesUploaded / (1024 * 1024); }
            }
            public string BytesUploadedString
            {
                get
                {
                    // Switches units above 1000 MB. For example, 524,288,000 bytes is 500 MB and
                    // shows "500.0 MB", while 2,147,483,648 bytes is 2048 MB and shows "2.00 GB".
                    if (BytesUploadedMegs > 1000)
                    {
                        return string.Format("{0:#,##0.00} GB", BytesUploadedGigs);
                    }
                    else
                    {
                        return string.Format("{0:#,##0.0} MB", BytesUploadedMegs);
                    }
                }
            }
            /// <summary>
            /// Computed live from the current clock on every read.
            /// </summary>
            public TimeSpan ElapsedTime
            {
                get { return DateTime.Now - StartTime; }
            }
            public double FileSizeBytes
            {
                get { return m_FileSizeBytes; }
                set { m_FileSizeBytes = value; }
            }
            public float FileSizeGigs
            {
                get { return (float)m_FileSizeBytes / (1024 * 1024 * 1024); }
            }
            public double FileSizeKB
            {
                get { return m_FileSizeBytes / 1024; }
            }
            public float FileSizeMegs
            {
                get { return (float)m_FileSizeBytes / (1024 * 1024); }
            }
            public string FileSizeString
            {
                get
                {
                    // Same rule as BytesUploadedString: 1,048,576,000 bytes is exactly 1000 MB,
                    // which is not above 1000, so it shows "1,000.0 MB".
                    if (FileSizeMegs > 1000)
                    {
                        return string.Format("{0:#,##0.00} GB", FileSizeGigs);
                    }
                    else
                    {
                        return string.Format("{0:#,##0.0} MB", FileSizeMegs);
                    }
                }
            }
        }


        /// <summary>
        /// Builds a fixed list of display strings in ascending UTC offset, from UTC-12:00 to
        /// UTC+13:00. The list is cleared first, so calling the method again does not duplicate
        /// entries.
        /// </summary>
        private void loadTimeZones()
        {
            m_supportedTimeZones.Clear();

            // Due to library requirements we will do a direct hard code of the time zones and offsets
            // See https://msdn.microsoft.com/en-us/library/ms912391.aspx?f=255&MSPPError=-2147217396


            m_supportedTimeZones.Add("(UTC-12:00) International Date Line West");
            m_supportedTimeZones.Add("(UTC-11:00) Coordinated Universal Time-11");
            m_supportedTimeZones.Add("(UTC-10:00) Hawaii");
            m_supportedTimeZones.Add("(UTC-09:00) Alaska");
            m_supportedTimeZones.Add("(UTC-08:00) Baja California");
            m_supportedTimeZones.Add("(UTC-08:00) Pacific Time (US & Canada)");
            m_supportedTimeZones.Add("(UTC-07:00) Arizona");
            m_supportedTimeZones.Add("(UTC-07:00) Chihuahua, La Paz, Mazatlan");
            m_supportedTimeZones.Add("(UTC-07:00) Mountain Time (US & Canada)");
            m_supportedTimeZones.Add("(UTC-06:00) Central America");
            m_supportedTimeZones.Add("(UTC-06:00) Central Time (US & Canada)");
            m_supportedTimeZones.Add("(UTC-06:00) Guadalajara, Mexico City, Monterrey");
            m_supportedTimeZones.Add("(UTC-06:00) Saskatchewan");
            m_supportedTimeZones.Add("(UTC-05:00) Bogota, Lima, Quito");
            m_supportedTimeZones.Add("(UTC-05:00) Eastern Time (US & Canada)");
            m_supportedTimeZones.Add("(UTC-05:00) Indiana (East)");
            m_supportedTimeZones.Add("(UTC-04:30) Caracas");
            m_supportedTimeZones.Add("(UTC-04:00) Asuncion");
            m_supportedTimeZones.Add("(UTC-04:00) Atlantic Time (Canada)");
            m_supportedTimeZones.Add("(UTC-04:00) Cuiaba");
            m_supportedTimeZones.Add("(UTC-04:00) Georgetown, La Paz, Manaus, San Juan");
            m_supportedTimeZones.Add("(UTC-04:00) Santiago");
            m_supportedTimeZones.Add("(UTC-03:30) Newfoundland");
            m_supportedTimeZones.Add("(UTC-03:00) Brasilia");
            m_supportedTimeZones.Add("(UTC-03:00) Buenos Aires");
            m_supportedTimeZones.Add("(UTC-03:00) Cayenne, Fortaleza");
            m_supportedTimeZones.Add("(UTC-03:00) Greenland");
            m_supportedTimeZones.Add("(UTC-03:00) Montevideo");
            m_supportedTimeZones.Add("(UTC-03:00) Salvador");
            m_supportedTimeZones.Add("(UTC-02:00) Coordinated Universal Time-02");
            m_supportedTimeZones.Add("(UTC-02:00) Mid-Atlantic - Old");
            m_supportedTimeZones.Add("(UTC-01:00) Azores");
            m_supportedTimeZones.Add("(UTC-01:00) Cape Verde Is.");
            m_supportedTimeZones.Add("(UTC) Casablanca");
            m_supportedTimeZones.Add("(UTC) Coordinated Universal Time");
            m_supportedTimeZones.Add("(UTC) Dublin, Edinburgh, Lisbon, London");
            m_supportedTimeZones.Add("(UTC) Monrovia, Reykjavik");
            m_supportedTimeZones.Add("(UTC+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna");
            m_supportedTimeZones.Add("(UTC+01:00) Belgrade, Bratislava, Budapest, Ljubljana, Prague");
            m_supportedTimeZones.Add("(UTC+01:00) Brussels, Copenhagen, Madrid, Paris");
            m_supportedTimeZones.Add("(UTC+01:00) Sarajevo, Skopje, Warsaw, Zagreb");
            m_supportedTimeZones.Add("(UTC+01:00) West Central Africa");
            m_supportedTimeZones.Add("(UTC+01:00) Windhoek");
            m_supportedTimeZones.Add("(UTC+02:00) Athens, Bucharest");
            m_supportedTimeZones.Add("(UTC+02:00) Beirut");
            m_supportedTimeZones.Add("(UTC+02:00) Cairo");
            m_supportedTimeZones.Add("(UTC+02:00) Damascus");
            m_supportedTimeZones.Add("(UTC+02:00) E. Europe");
            m_supportedTimeZones.Add("(UTC+02:00) Harare, Pretoria");
            m_supportedTimeZones.Add("(UTC+02:00) Helsinki, Kyiv, Riga, Sofia, Tallinn, Vilnius");
            m_supportedTimeZones.Add("(UTC+02:00) Istanbul");
            m_supportedTimeZones.Add("(UTC+02:00) Jerusalem");
            m_supportedTimeZones.Add("(UTC+02:00) Tripoli");
            m_supportedTimeZones.Add("(UTC+03:00) Amman");
            m_supportedTimeZones.Add("(UTC+03:00) Baghdad");
            m_supportedTimeZones.Add("(UTC+03:00) Kaliningrad, Minsk");
            m_supportedTimeZones.Add("(UTC+03:00) Kuwait, Riyadh");
            m_supportedTimeZones.Add("(UTC+03:00) Nairobi");
            m_supportedTimeZones.Add("(UTC+03:30) Tehran");
            m_supportedTimeZones.Add("(UTC+04:00) Abu Dhabi, Muscat");
            m_supportedTimeZones.Add("(UTC+04:00) Baku");
            m_supportedTimeZones.Add("(UTC+04:00) Moscow, St. Petersburg, Volgograd");
            m_supportedTimeZones.Add("(UTC+04:00) Port Louis");
            m_supportedTimeZones.Add("(UTC+04:00) Tbilisi");
            m_supportedTimeZones.Add("(UTC+04:00) Yerevan");
            m_supportedTimeZones.Add("(UTC+04:30) Kabul");
            m_supportedTimeZones.Add("(UTC+05:00) Ashgabat, Tashkent");
            m_supportedTimeZones.Add("(UTC+05:00) Islamabad, Karachi");
            m_supportedTimeZones.Add("(UTC+05:30) Chennai, Kolkata, Mumbai, New Delhi");
            m_supportedTimeZones.Add("(UTC+05:30) Sri Jayawardenepura");
            m_supportedTimeZones.Add("(UTC+05:45) Kathmandu");
            m_supportedTimeZones.Add("(UTC+06:00) Astana");
            m_supportedTimeZones.Add("(UTC+06:00) Dhaka");
            m_supportedTimeZones.Add("(UTC+06:00) Ekaterinburg");
            m_supportedTimeZones.Add("(UTC+06:30) Yangon (Rangoon)");
            m_supportedTimeZones.Add("(UTC+07:00) Bangkok, Hanoi, Jakarta");
            m_supportedTimeZones.Add("(UTC+07:00) Novosibirsk");
            m_supportedTimeZones.Add("(UTC+08:00) Beijing, Chongqing, Hong Kong, Urumqi");
            m_supportedTimeZones.Add("(UTC+08:00) Krasnoyarsk");
            m_supportedTimeZones.Add("(UTC+08:00) Kuala Lumpur, Singapore");
            m_supportedTimeZones.Add("(UTC+08:00) Perth");
            m_supportedTimeZones.Add("(UTC+08:00) Taipei");
            m_supportedTimeZones.Add("(UTC+08:00) Ulaanbaatar");
            m_supportedTimeZones.Add("(UTC+09:00) Irkutsk");
            m_supportedTimeZones.Add("(UTC+09:00) Osaka, Sapporo, Tokyo");
            m_supportedTimeZones.Add("(UTC+09:00) Seoul");
            m_supportedTimeZones.Add("(UTC+09:30) Adelaide");
            m_supportedTimeZones.Add("(UTC+09:30) Darwin");
            m_supportedTimeZones.Add("(UTC+10:00) Brisbane");
            m_supportedTimeZones.Add("(UTC+10:00) Canberra, Melbourne, Sydney");
            m_supportedTimeZones.Add("(UTC+10:00) Guam, Port Moresby");
            m_supportedTimeZones.Add("(UTC+10:00) Hobart");
            m_supportedTimeZones.Add("(UTC+10:00) Yakutsk");
            m_supportedTimeZones.Add("(UTC+11:00) Solomon Is., New Caledonia");
            m_supportedTimeZones.Add("(UTC+11:00) Vladivostok");
            m_supportedTimeZones.Add("(UTC+12:00) Auckland, Wellington");
            m_supportedTimeZones.Add("(UTC+12:00) Coordinated Universal Time+12");
            m_supportedTimeZones.Add("(UTC+12:00) Fiji");
            m_supportedTimeZones.Add("(UTC+12:00) Magadan");
            m_supportedTimeZones.Add("(UTC+12:00) Petropavlovsk-Kamchatsky - Old");
            m_supportedTimeZones.Add("(UTC+13:00) Nuku'alofa");
            m_supportedTimeZones.Add("(UTC+13:00) Samoa");


        }

        /// <summary>
        /// Each Raise helper checks for subscribers and invokes them synchronously on the calling
        /// thread, which may be a worker thread.
        /// </summary>
        private void RaiseOnCompressionCompleteEvent()
        {
            if (OnCompressionCompleteEvent != null)
                OnCompressionCompleteEvent();
        }

        private void RaiseOnCompressionProgressEvent(progressEventArgs e)
        {
            if (OnCompressionProgressEvent != null)
                OnCompressionProgressEvent(e);
        }

        private void RaiseOnFileCopyCompleteEvent()
        {
            if (OnFileCopyCompleteEvent != null)
                OnFileCopyCompleteEvent();
        }

        private void RaiseOnFileCopyStartedEvent()
        {
            if (OnFileCoptStartedEvent != null)
                OnFileCoptStartedEvent(this);
        }

        /// <summary>
        /// A null UserData tells subscribers the login failed.
        /// </summary>
        private void RaiseOnFinishedLoginEvent(clsClientUploaderUserData UserData)
        {
            if (OnFinishedLoginEvent != null)
                OnFinishedLoginEvent(this, UserData);
        }

        private void RaiseOnStartCompressionEvent()
        {
            if (OnStartCompressionEvent != null)
                OnStartCompressionEvent();
        }

        private void RaiseOnStartLoginEvent()
        {
            if (OnStartLoginEvent != null)
                OnStartLoginEvent(this);
        }

        /// <summary>
        /// The message can be null, as when the login request itself fails.
        /// </summary>
        private void RaiseOnSystemMessageEvent(string message)
        {
            if (OnSystemMessageEvent != null)
                OnSystemMessageEvent(this, message);
        }

        private void RaiseOnUploadCompleteEvent()
        {
            if (OnUploadCompleteEvent != null)
                OnUploadCompleteEvent();
        }

        private void RaiseOnUploadProgressEvent(ProgressChangedEventArgs e)
        {
            if (OnUploadProgressEvent != null)
                OnUploadProgressEvent(e);
        }

        private void RaiseOnUploadStartedEvent()
        {
            if (OnUploadStartedEvent != null)
                OnUploadStartedEvent(this);
        }

        private void RaiseResumeUploadEvent()
        {
            if (OnResumeUploadinEvent != null)
                OnResumeUploadinEvent(this);
        }
        /// <summary>
        /// Runs synchronously on the caller's thread. It saves the job with its receipt before the
        /// transfer, so an interrupted upload can resume with the same receipt. RunWorkerAsync
        /// throws InvalidOperationException if the upload worker is still busy.
        /// </summary>
        private void startUpload()
        {

            //check to see if we are continuing from a canceled upload
            //if so, do NOT ask the upload manager for a new receipt as we already have it.
            if (!this.uploadData.manifest.bResume)
            {
                this.uploadData.receipt = getReceipt(this.uploadData.manifest);
            }

            //write server received manifest and receipt object to disk
            File.WriteAllText(ResumeDataFileName, JsonConvert.SerializeObject(uploadData));

            backgroundWorkerUpload.RunWorkerAsync(this.uploadData);
        }
        /// <summary>
        /// Sends every container in order. For each one it asks the server for the size already
        /// stored, skips complete files, appends to partial ones and uploads new ones from the
        /// start. Progress is reported against the byte total of all containers.
        /// </summary>
        private void UploadData(ref object sender, ref DoWorkEventArgs e, int retyCount)
        {
          

            UploadProgressChangedEventArgs args = new UploadProgressChangedEventArgs();

            // The FTP credentials are the login name and the plain trimmed password.
            string m_ftpUserName = m_userName;
            string m_ftpPassword = m_password;

            bool bHaveExistingFile = false;
            double partialFileSize = 0;



            backgroundWorkerUpload.ReportProgress(0, args);

            clsClientUploaderData dData = (clsClientUploaderData)e.Argument;
            double bytesSent = 0;
           
            // Sums all container sizes so the percentage covers the whole job, not a single file.
            double totalUploadFileBytes = 0;
            foreach (clsUploadContainer u in dData.manifest.uploadContainers)
            {
                totalUploadFileBytes += u.byteCount;
            }

            foreach (clsUploadContainer u in dData.manifest.uploadContainers)
            {
                args.currentStep = "Connecting...";
                backgroundWorkerUpload.ReportProgress(0, args);

                string ftpServer = "";

                string ftpURL = "";
                if (dData.manifest.bBetaMode)
                {
                    if(dData.receipt.FtpURL.ToLower().StartsWith("ftp://"))
                    {
                        ftpURL = dData.receipt.FtpURL + dData.receipt.uploadPath + Path.GetFileName(u.fileName);
                    }
                    else
                    {
                        ftpURL = "ftp://ftp.uploads.example/_ImportsBeta" + dData.receipt.uploadPath + Path.GetFileName(u.fileName);
                    }
                    
                }
                else
                {
                    if (dData.receipt.FtpURL.ToLower().StartsWith("ftp://"))
                    {
                        ftpURL = dData.receipt.FtpURL + dData.receipt.uploadPath + Path.GetFileName(u.fileName);
                    }
                    else
                    {
                        ftpURL = "ftp://ftp.uploads.example/_Imports" + dData.receipt.uploadPath + Path.GetFileName(u.fileName);
                    }
                }

                 
                ftpServer = ftpURL;

                AppLog("\r\nStart Upload: " + ftpServer);





                //look for partial upload the the ftp server
                AppLog("\r\nLooking for partial upload");

                //Create a web request for querying the ftp site
                var partialFileSizeFTPRequest = (FtpWebRequest)FtpWebRequest.Create(ftpServer);
                // This size query decides between skipping, appending and a fresh upload.
                partialFileSizeFTPRequest.Credentials = new NetworkCredential(m_ftpUserName, m_ftpPassword);
                partialFileSizeFTPRequest.UseBinary = true;
                partialFileSizeFTPRequest.EnableSsl = m_settings.bEnableSsl;
                partialFileSizeFTPRequest.UsePassive = true; // Set this to true for most cases
                partialFileSizeFTPRequest.KeepAlive = true; // Set this to true for most cases
                partialFileSizeFTPRequest.Method = System.Net.WebRequestMethods.Ftp.GetFileSize;
                bHaveExistingFile = false;
                partialFileSize = 0;

                AppLog("\r\nSource file: " + u.fileName + " size: " + u.byteCount);
                try
                {
                    //Send the size query to the ftp site
                    var partialFileSizeFTPResponse = (FtpWebResponse)partialFileSizeFTPRequest.GetResponse(); // Send the request and read the response
                    bHaveExistingFile = true;
                    partialFileSize = partialFileSizeFTPResponse.ContentLength;
                    partialFileSizeFTPResponse.Close();

                    // A server copy as large as the local container counts as complete. Its bytes
                    // are added to the progress total and the next container is processed.
                    if (partialFileSize == u.byteCount)
                    {
                        //the partial file size is the same size as the existing file, so this file is complete
                        //move to the next file.
                        bytesSent += partialFileSize;

                        AppLog("\r\nPartial file size equals upload file size. Move to next.");

                        continue;
                    }
                    AppLog("\r\npartial file size returned. size: " + partialFileSize);

                }
                catch (WebException wex)
                {
                    FtpWebResponse response = (FtpWebResponse)wex.Response;
                    // Status 550 (file unavailable) means a fresh upload. Status 530 (not logged
                    // in) throws, ending the worker with an error that becomes a system message.
                    // Any other failure leaves bHaveExistingFile false, so the file is uploaded
                    // from the start.
                    if (response != null && response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                    {
                        bHaveExistingFile = false;
                        partialFileSize = 0;
                        AppLog("\r\npartial file not found");
                    }
                    if (response != null && response.StatusCode == FtpStatusCode.NotLoggedIn)
                        throw new NotImplementedException("Unable to login to the server.");


                }
                catch (Exception ex)
                {
                    //unhandled exception thrown when requesting partial File size
                    Console.Write(ex.Message);
                }


                args.currentStep = "Uploading";
                backgroundWorkerUpload.ReportProgress(0, args);

                //Create a web request for the ftp to upload the file
                var ftpRequest = (FtpWebRequest)FtpWebRequest.Create(ftpServer);

                // Append continues an existing server file; UploadFile writes a new one.
                if (bHaveExistingFile)
                {
                    ftpRequest.Method = WebRequestMethods.Ftp.AppendFile;
                    AppLog("\r\nWebRequestMethods.Ftp.AppendFile");
                }
                else
                {
                    ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;
                    AppLog("\r\nWebRequestMethods.Ftp.UploadFile");

                }

                ftpRequest.UseBinary = true;
                ftpRequest.EnableSsl = m_settings.bEnableSsl;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = false;
                ftpRequest.Credentials = new NetworkCredential(m_ftpUserName, m_ftpPassword);
                ftpRequest.ContentLength = (long)totalUploadFileBytes;


                //Upload the file
                try
                {
                    BackgroundWorker worker = (BackgroundWorker)sender;
                    //file stream to upload
                    using (FileStream fs = File.OpenRead(u.fileName))
                    {
                        //get ftp request stream
                        using (Stream requestStream = ftpRequest.GetRequestStream())
                        {
                            // Reads and writes in 262,144-byte (256 KiB) chunks.
                            byte[] buffer = new Byte[256 * 1024];

                            // The local stream is moved to the server's length. If the server
                            // holds 300,000,000 of a 1,000,000,000-byte container, only the last
                            // 700,000,000 bytes are sent, and the 300,000,000 are counted up front
                            // so the percentage continues.
                            if (partialFileSize > 0)
                            {
                                //add the partial file size to the existing position
                                fs.Seek((long)partialFileSize, SeekOrigin.Begin);
                                bytesSent += partialFileSize; //add the partial file size to the total bytes sent
                            }

                            args.FileSizeBytes = totalUploadFileBytes;

                            int count;
                            while ((count = fs.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                while (m_Pause)
                                    Thread.Sleep(1000);

                                // Cancellation is checked once per chunk. A pending cancel
                                // discards the chunk just read, sets e.Cancel and returns without
                                // raising the upload complete event.
                                if (!worker.CancellationPending)
                                {
                                    requestStream.Write(buffer, 0, count);

                                    bytesSent += count;

                                    // With a 2,000,000,000-byte total and 500,000,000 bytes sent,
                                    // this gives 25, which is truncated to int for ReportProgress.
                                    double percent = (bytesSent / totalUploadFileBytes) * 100;

                                    args.BytesUploaded = bytesSent;
                                    backgroundWorkerUpload.ReportProgress((int)percent, args);
                                }
                                else
                                {
                                    e.Cancel = true;
                                    return;

                                }
                            }


                        }
                    }


                }
                catch (Exception ex)
                {
                    AppLog("\r\nException: " + ex.Message + " \r\n call stack: " + ex.StackTrace + " ");
                    // The post-increment compares the old count. Failures at counts 0 through 9
                    // recurse with 1 through 10, and a failure at 10 throws with "11" in its
                    // message, so there are at most 11 attempts. Each retry starts again from the
                    // first container with fresh counters, and finished containers are skipped by
                    // the size check. The return stops this loop because the inner call finishes
                    // the job.
                    if (retyCount++ == 10)
                        throw new NotImplementedException("FTP Upload Error: retry count: " + retyCount.ToString());
                    else
                    {
                        //start over, and check for the partial file again
                        UploadData(ref sender, ref e, retyCount);
                        return;
                    }
                }




            }
            AppLog("\r\nClosing connection to server");

            // The final 100% report comes before the upload complete event. Both happen before the
            // completion handler posts finished.
            args.currentStep = "Closing connection to server";
            backgroundWorkerUpload.ReportProgress(100, args);

            //send the upload complete event
            RaiseOnUploadCompleteEvent();
        }


        #endregion

        // Events

        private void ziplib_CloseZipEvent(object sender, closeZipEventArgs e)
        {
            // Runs on the compression thread while zipFolder works. It adds to
            // uploadData.manifest, the same object as the worker's data, so the list cleared in
            // DoWork is refilled here.
            uploadData.manifest.uploadContainers.Add(new clsUploadContainer(e.zipFileName, e.byteCount));
        }

        private void ziplib_newZipEvent(object sender, newZipEventArgs e)
        {
            // Only writes the new file name to the console.
            Console.WriteLine("new zip file: " + e.newZipFileName);
        }


    }
}
