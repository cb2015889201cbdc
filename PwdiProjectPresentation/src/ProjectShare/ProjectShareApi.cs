/*
 * Static client for the ProjectShare REST service. Initialise resolves the service and portal base
 * URLs as tasks, and it must run before any other member, because every request and the token
 * depend on ServiceUrl. Each data call builds a relative repository URL, sends it through
 * SendRequest, and reads the returned status and instances. A delegate security token is fetched
 * lazily and cached in a static field. It is cleared on 401 and 500 responses, and SendRequest
 * repeats a request once after a 401. File content never travels through the JSON calls: create
 * and update obtain a write URL, upload the local file to blob storage, then send a second request
 * to record the upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PwdiProjectPresentation.Messages;
using PwdiProjectPresentation.Utils;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System.Web.Script.Serialization;

namespace PwdiProjectPresentation.ProjectShare
{
    public class ProjectShareAPI
    {
        /// <summary>
        /// Readers block on .Result, so the first use waits for the discovery lookup to finish.
        /// </summary>
        private static Task<string> ServiceUrl { get; set; }
        private static Task<string> SharePortalUrl { get; set; }

        /// <summary>
        /// Init method, which initializes the ServiceUrl and PortalUrl based on the buddyCode argument
        /// </summary>
        /// <param name="buddyCode">Buddy code (region), 1 when not given</param>
        public static void Initialise(int? buddyCode)
        {
            // Both lookups use the same discovery endpoint with a different url key, and a null
            // buddyCode falls back to region 1, e.g. Initialise(null) queries region=1.
            ServiceUrl = ConnectServicesUtils.GetUriByBuddi($@"{Properties.Settings.Default.ProjectShareDiscoveryUrl}?url={"ProjectShare.Url"}&region={buddyCode ?? 1}");
            SharePortalUrl = ConnectServicesUtils.GetUriByBuddi($@"{Properties.Settings.Default.ProjectShareDiscoveryUrl}?url={"ProjectSharedFederatedUI.URL"}&region={buddyCode ?? 1}");
        }

        /// <summary>
        /// Returns the web portal url
        /// </summary>
        /// <param name="projectId">The Project Id</param>
        /// <param name="fodlerId">The Folder Id</param>
        /// <returns></returns>
        public static string GetPortalFolderUrl(string projectId, string fodlerId)
        {
            // Builds a fragment route on the portal base, e.g. base#/proj/folder, blocking until
            // the portal URL task completes.
            return $"{SharePortalUrl.Result}#/{projectId}/{fodlerId}";
        }
        /// <summary>
        /// Same form as the folder URL with the file id appended, e.g. base#/proj/folder/file.
        /// </summary>
        public static string GetPortalFileUrl(string projectId, string fodlerId, string fileId)
        {
            return $"{SharePortalUrl.Result}#/{projectId}/{fodlerId}/{fileId}";
        }

        /// <summary>
        /// Shared by all calls; null means the next Token read fetches a new one, which the request
        /// methods force by resetting it.
        /// </summary>
        private static string _token = null;
        private static string Token
        {
            get
            {
                if (_token == null)
                {
                    // Requested for the resolved service URL, so this waits on ServiceUrl as well.
                    _token = ConnectClient.ConnectClient.Instance.GetSerializedDelegateSecurityToken(ServiceUrl.Result);
                }
                return _token;
            }
        }

        #region private

        /// <summary>
        /// Send HTTP request handling token expiration
        /// </summary>
        /// <param name="url"></param>
        /// <param name="stringData"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public static ServiceResponse SendRequest(String url, string stringData = null, string method = "POST")
        {
            // One retry only: after a 401 the cached token is discarded and the request is resent
            // with a newly fetched token, and a second 401 is returned to the caller.
            var res = SendRequestOnce(url, stringData, method);
            if (res.StatusCode == HttpStatusCode.Unauthorized)
            {
                _token = null;
                res = SendRequestOnce(url, stringData, method);
            }
            return res;
        }

        /// <summary>
        /// Send HTTP request
        /// </summary>
        /// <param name="url"></param>
        /// <param name="stringData"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public static ServiceResponse SendRequestOnce(string url, string stringData = null, string method = "POST")
        {
            // url is relative to the service base, e.g. "v2.4/repositories/..."; the separating
            // slash is added here.
            string fillUrl = ServiceUrl.Result + "/" + url;

            HttpWebRequest request = WebRequest.Create(fillUrl) as HttpWebRequest;
            request.Method = method;
            request.ContentType = "application/json";
            // Reading Token here may fetch the token before the request is sent.
            request.Headers.Add("Authorization", "Token " + Token);
            request.Accept = @"*/*";

            if (stringData != null)
            {
                // UTF-8 without a byte order mark, and ContentLength is the byte count, not the
                // string length, so a body with non-ASCII characters is still framed correctly.
                byte[] data = new UTF8Encoding(false).GetBytes(stringData);
                request.ContentLength = data.Length;

                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            else
            {
                // Requests without a body, including GETs, send an explicit zero length.
                request.ContentLength = 0;
            }

            Ump.Provider.WriteInfo($@"SEND {method}:{fillUrl}");

            HttpWebResponse response;
            try
            {
                response = request.GetResponse() as HttpWebResponse;
            }
            catch (WebException e)
            {
                // Non-success statuses arrive as a WebException whose Response still carries
                // status, headers and body, so processing continues with it below.
                response = e.Response as HttpWebResponse;
                // With no response at all, such as a connection failure, the result is 408 for a
                // timeout or 500 otherwise, with no body or ETag.
                if (response == null) return new ServiceResponse { StatusCode = (e.Status == WebExceptionStatus.Timeout) ? HttpStatusCode.RequestTimeout : HttpStatusCode.InternalServerError };
                if (response.StatusCode == HttpStatusCode.InternalServerError || response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // The token is dropped on 500 as well as 401, so the next call fetches a fresh
                    // one.
                    _token = null;
                }
            }

            Ump.Provider.WriteInfo($@"RESPONSE:{response.StatusCode}");
            var result = new ServiceResponse
            {
                StatusCode = response.StatusCode,
                ETag = response.Headers["ETag"],
            };
            // The body is read whole into an already completed task; if reading fails,
            // ResponseString is null and the status is still returned.
            using (var stream = response.GetResponseStream())
            {
                try
                {
                    using (var reader = new StreamReader(stream))
                        result.ResponseString = Task.FromResult<string>(reader.ReadToEnd());
                }
                catch
                {
                    result.ResponseString = null;
                }
            }

            return result;
        }
        #endregion // private

        // ---------------------------------------------------------------------
        // ProjectShare specific http methods: start
        // ---------------------------------------------------------------------
        /// <summary>
        /// check project share file EA lock attribute
        /// </summary>
        /// <param name="connectProjectId">Related project in ConnectApp/Portal</param>
        /// <param name="fileId">File instance id</param>
        /// <returns></returns>
        public static bool IsLocked(string connectProjectId, string fileId)
        {
            // A non-OK status, an empty result or a null Locked value all yield false.
            var url = string.Format(@"v2.4/repositories/BentleyCONNECT.ProjectShareV2--{0}/ProjectShare/File/{1}", connectProjectId, fileId);
            var result = SendRequest(url, null, "GET");
            if (result.StatusCode != HttpStatusCode.OK) return false;

            var instance = result.Instances.FirstOrDefault();
            if (instance == null) return false;

            var locked = instance.properties["Locked"];
            if (locked == null) return false;

            return (bool)locked;
        }

        /// <summary>
        /// Locked by user
        /// </summary>
        /// <param name="connectProjectId">Related project in ConnectApp/Portal</param>
        /// <param name="fileId">File instance id</param>
        /// <returns></returns>
        public static String LockedBy(string connectProjectId, string fileId)
        {
            var url = string.Format(@"v2.4/repositories/BentleyCONNECT.ProjectShareV2--{0}/ProjectShare/File/{1}", connectProjectId, fileId);
            var result = SendRequest(url, null, "GET");
            if (result.StatusCode != HttpStatusCode.OK) return "";

            var instance = result.Instances.FirstOrDefault();
            if (instance == null) return "";

            // The result is an empty string when the lookup fails or the file is not locked;
            // otherwise the file's ModifiedBy value is returned as the locker.
            var locked = instance.properties["Locked"];
            if (locked == null || (bool)locked == false) return "";

            return instance.properties["ModifiedBy"] as string;
        }

        /// <summary>
        /// Lock file
        /// </summary>
        /// <param name="connectProjectId"></param>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static HttpStatusCode Lock(string connectProjectId, string fileId)
        {
            // The body carries only the id and Locked=true.
            var file = new PsFile(fileId) { Locked = true };
            var url = string.Format(@"v2.4/repositories/BentleyCONNECT.ProjectShareV2--{0}/ProjectShare/File/{1}", connectProjectId, fileId);
            var result = SendRequest(url, file.AsJson(), "POST");
            if (result.StatusCode != HttpStatusCode.OK) return result.StatusCode;

            // OK alone is not taken as success: the Locked value in instanceAfterChange is
            // checked, and false maps to 304 NotModified.
            var locked = (bool)result.ChangedInstance.instanceAfterChange.properties["Locked"];
            if (!locked) return HttpStatusCode.NotModified;
            return HttpStatusCode.OK;
        }

        /// <summary>
        /// Update custom properties
        /// </summary>
        /// <param name="connectProjectId"></param>
        /// <param name="fileId"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        public static HttpStatusCode UpdateCustomProperties(string connectProjectId, string fileId, List<CustomProperty> properties)
        {
            // Sends only the id and the custom property list, and returns the raw status without
            // inspecting the changed instance.
            var file = new PsFile(fileId) { CustomProperties = properties };
            var url = string.Format(@"v2.4/repositories/BentleyCONNECT.ProjectShareV2--{0}/ProjectShare/File/{1}", connectProjectId, fileId);
            var result = SendRequest(url, file.AsJson(), "POST");
            return result.StatusCode;
        }

        /// <summary>
        /// The file size is sent with the unlock. A null size, the default, leaves Size out of the
        /// body.
        /// </summary>
        public static HttpStatusCode UnLock(string connectProjectId, string fileId, long? fileSize = null)
        {
            var file = new PsFile(fileId) { Locked = false };
            if (fileSize != null) file.Size = (long)fileSize;
            var url = string.Format(@"v2.4/repositories/BentleyCONNECT.ProjectShareV2--{0}/ProjectShare/File/{1}", connectProjectId, fileId);
            var result = SendRequest(url, file.AsJson(), "POST");
            if (result.StatusCode != HttpStatusCode.OK) return result.StatusCode;

            // Mirrors Lock: a file still locked after an OK response is reported as NotModified.
            var locked = (bool)result.ChangedInstance.instanceAfterChange.properties["Locked"];
            if (locked) return HttpStatusCode.NotModified;
            return HttpStatusCode.OK;
        }

        /// <summary>
        /// Upload/Save file on PS
        /// </summary>
        /// <param name="connectProjectId"></param>
        /// <param name="fileId"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static HttpStatusCode UpdateFile(string connectProjectId, string fileId, string filePath)
        {
            ServiceResponse response;

            // Get file access
            response = SendRequest(string.Format(@"v2.4/repositories/BentleyCONNECT.ProjectShareV2--{0}/ProjectShare/File/{1}/FileAccess.FileAccessKey/?$filter=Permissions+eq+'Write'", connectProjectId, fileId), null, "GET");
            if (response.StatusCode != HttpStatusCode.OK) return response.StatusCode;

            var instance = response.Instances.FirstOrDefault();
            // A missing key, a key without Write permission or one without a Url each return 403
            // Forbidden before any upload is tried.
            if (instance == null) return HttpStatusCode.Forbidden;

            if (instance.properties["Permissions"] as string != "Write") return HttpStatusCode.Forbidden;

            var accessUrl = instance.properties["Url"] as string;
            if (accessUrl == null) return HttpStatusCode.Forbidden;

            // Upload
            var blob = new CloudBlockBlob(new Uri(accessUrl));
            try
            {
                // FileShare.None keeps other processes from opening the file during the upload; if
                // the file is already open elsewhere, Open throws and the catch below returns
                // NotModified.
                using (var fisExclusive = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None)) // Lock file
                {
                    fisExclusive.Position = 0;
                    blob.UploadFromStream(fisExclusive);
                }
            }
            catch (Exception e)
            {
                // Any failure while opening or uploading returns 304 NotModified, and the
                // confirmation step is skipped.
                return HttpStatusCode.NotModified;
            }

            // Confirm upload
            response = SendRequest(string.Format(@"v2.4/repositories/BentleyCONNECT.ProjectShareV2--{0}/FileAccess/FileAccessKey/{1}/UploadConfirmation", connectProjectId, instance.instanceId), null, "POST");
            // Confirmation is addressed by the access key's instance id, not the file id. Because
            // && binds tighter than ||, this reads as "status neither OK nor Created, or change
            // not 'Created'", and either case gives NotModified; the short-circuit means
            // ChangedInstance is only read on OK or Created.
            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created || response.ChangedInstance.change != "Created")
            {
                return HttpStatusCode.NotModified;
            }

            return HttpStatusCode.OK;
        }

        /// <summary>
        /// check file exist
        /// </summary>
        /// <param name="connectProjectId"></param>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static bool FileExist(string connectProjectId, string fileId)
        {
            // Existence means GetFile found an instance whose id equals fileId exactly.
            return null != GetFile(connectProjectId, fileId);
        }

        public static PsFile GetFile(string connectProjectId, string fileId)
        {
            ServiceResponse response = SendRequest(string.Format(@"v2.4/repositories/BentleyCONNECT.ProjectShareV2--{0}/ProjectShare/File?$filter=$id eq '{1}'", connectProjectId, fileId), null, "GET");
            if (response.StatusCode != HttpStatusCode.OK) return null;

            var instance = response.Instances.FirstOrDefault();
            // A returned instance with a different id is treated as not found.
            if (instance == null || instance.instanceId != fileId) return null;

            return new PsFile(instance);
        }

        /// <summary>
        /// Return true if folder already exist
        /// </summary>
        /// <param name="connectProjectId"></param>
        /// <param name="folderId"></param>
        /// <returns></returns>
        public static bool FolderExist(string connectProjectId, string folderId)
        {
            var response = SendRequest(string.Format(@"v2.4/repositories/BentleyCONNECT.ProjectShareV2--{0}/ProjectShare/Folder?$filter=$id eq '{1}'", connectProjectId, folderId), null, "GET");
            if (response.StatusCode != HttpStatusCode.OK) return false;

            var instances = response.Instances.ToList();
            // Only exactly one instance with the matching id counts; zero or several give false.
            return (instances.Count == 1 && instances[0].instanceId == folderId);
        }

        /// <summary>
        /// Create root folder for project with specified id
        /// </summary>
        /// <param name="connectProjectId"></param>
        /// <returns></returns>
        public static HttpStatusCode CreateRootFolder(string connectProjectId)
        {
            // The project id is used as the root folder's instance id, and the status is returned
            // without inspecting the body.
            var folder = new PsFolder(connectProjectId, true);
            var response = SendRequest(string.Format(@"v2.4/repositories/BentleyCONNECT.ProjectShareV2--{0}/ProjectShare/Folder", connectProjectId), folder.AsJson(), "POST");
            return response.StatusCode;
        }

        /// <summary>
        /// Create file
        /// </summary>
        /// <param name="connectProjectId"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static HttpStatusCode CreateFile(string connectProjectId, string fileName, string folderId, string filePath, out PsFile file)
        {
            // FileInfo.Length throws if the path does not exist, so a missing local file fails
            // before anything is sent.
            long fileSize = new FileInfo(filePath).Length;
            var f = new PsFile(fileName, fileSize, folderId);
            var response = SendRequest(string.Format(@"v2.4/repositories/BentleyCONNECT.ProjectShareV2--{0}/ProjectShare/File", connectProjectId), f.AsJson(), "POST");
            file = null;
            // On any status other than OK or Created, file stays null.
            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created) return response.StatusCode;

            // The created instance supplies the new id and the AccessUrl used as the blob target.
            file = new PsFile(response.ChangedInstance.instanceAfterChange);

            var blob = new CloudBlockBlob(new Uri(file.AccessUrl));

            try
            {
                using (var fisExclusive = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None)) // Lock file
                {
                    fisExclusive.Position = 0;
                    blob.UploadFromStream(fisExclusive);
                }
            }
            catch (StorageException e)
            {
                // Only StorageException maps to NotModified; other exceptions, such as the local
                // file being open elsewhere, propagate. In both cases file is already set, and the
                // record keeps FileExists false because the final update is never sent.
                return HttpStatusCode.NotModified;
            }

            // A partial update with FileExists=true marks the upload complete. It is sent with the
            // default POST method, and its status becomes the method's result.
            var f1 = new PsFile(file.InstanceId) { FileExists = true };
            response = SendRequest(string.Format(@"v2.4/repositories/BentleyCONNECT.ProjectShareV2--{0}/ProjectShare/File/{1}", connectProjectId, file.InstanceId), f1.AsJson());
            return response.StatusCode;
        }

        /// <summary>
        /// Create a new folder in a parent folder
        /// </summary>
        /// <param name="connectProjectId"></param>
        /// <param name="folderName"></param>
        /// <param name="folderId"></param>
        /// <param name="folder"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static HttpStatusCode CreateFolder(string connectProjectId, string folderName, string folderId, out PsFolder folder, string description = null)
        {
            var f = new PsFolder(folderName, folderId);
            // Description is added only when given, so a null leaves that key out of the body.
            if (description != null) { f.Description = description; }
            var response = SendRequest(string.Format(@"v2.4/repositories/BentleyCONNECT.ProjectShareV2--{0}/ProjectShare/Folder", connectProjectId), f.AsJson(), "POST");
            folder = null;
            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created) return response.StatusCode;

            // folder is assigned from instanceAfterChange only on OK or Created; otherwise it
            // stays null.
            folder = new PsFolder(response.ChangedInstance.instanceAfterChange);

            return response.StatusCode;
        }

        /// <summary>
        /// Rename folder
        /// </summary>
        /// <param name="connectProjectId">Related Connect Projcet Id</param>
        /// <param name="folderName">New name</param>
        /// <param name="folderId">Folder id</param>
        /// <param name="description">Description</param>
        /// <returns></returns>
        public static HttpStatusCode RenameFolder(string connectProjectId, string folderName, string folderId, string description = null)
        {
            // Partial update built from the id: only Name and, if given, Description are sent.
            var f = new PsFolder(folderId) { Name = folderName };
            if (description != null) { f.Description = description; }
            var response = SendRequest(string.Format(@"v2.4/repositories/BentleyCONNECT.ProjectShareV2--{0}/ProjectShare/Folder/{1}", connectProjectId, folderId), f.AsJson(), "POST");
            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created) return response.StatusCode;

            return response.StatusCode;
        }

        /// <summary>
        /// Get list of files in folder
        /// </summary>
        /// <param name="connectProjectId"></param>
        /// <param name="folderId"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public static List<PsFile> GetFiles(string connectProjectId, string folderId, out HttpStatusCode status)
        {
            // Get folder content
            ServiceResponse response = SendRequest(string.Format(@"v2.4/repositories/BentleyCONNECT.ProjectShareV2--{0}/ProjectShare/File?$filter=FolderHasContent-backward-Folder.$id+eq+'{1}'", connectProjectId, folderId), null, "GET");
            // status is always set, so callers can tell an empty folder (OK with an empty list)
            // from a failed call (non-OK with an empty list).
            status = response.StatusCode;
            if (response.StatusCode != HttpStatusCode.OK) return new List<PsFile>();

            return response.Instances.Select(instance => new PsFile(instance)).ToList();
        }

        /// <summary>
        /// Get list of folders in folder
        /// </summary>
        /// <param name="connectProjectId"></param>
        /// <param name="folderId"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public static List<PsFolder> GetFolders(string connectProjectId, string folderId, out HttpStatusCode status)
        {
            // Same FolderHasContent filter as GetFiles, applied to the Folder class, so this lists
            // folders held in folderId.
            ServiceResponse response = SendRequest(string.Format(@"v2.4/repositories/BentleyCONNECT.ProjectShareV2--{0}/ProjectShare/Folder?$filter=FolderHasContent-backward-Folder.$id+eq+'{1}'", connectProjectId, folderId), null, "GET");
            status = response.StatusCode;
            if (response.StatusCode != HttpStatusCode.OK) return new List<PsFolder>();
            return response.Instances.Select(instance => new PsFolder(instance)).ToList();
        }

        /// <summary>
        /// Delete file from PS
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public static HttpStatusCode DeleteFile(string connectProjectId, string fileId)
        {
            // The method marks the file as deleted
            var request = new Request { instance = new PsFile(fileId).Instance, requestOptions = new RequestOptions { CustomOptions = new Dictionary<string, object> { { "IsDeleted", true }, }, }, };
            // The body is a Request carrying IsDeleted in requestOptions.CustomOptions, serialized
            // from that object rather than through the adapter's InstanceWrapper.
            var response = SendRequest(string.Format(@"v2.4/repositories/BentleyCONNECT.ProjectShareV2--{0}/ProjectShare/File/{1}", connectProjectId, fileId), request.AsJson(), "POST");

            return response.StatusCode;
        }

        // ---------------------------------------------------------------------
        // ProjectShare specific http methods: end
        // ---------------------------------------------------------------------
    }
}
