using System;
using System.IO;
using System.Linq;
using System.Net;
using DmsApi.Storage;
using PwdiProjectPresentation.ProjectShare;

namespace PwdiProjectPresentation.ProjectStorage
{
    /// <summary>
    /// A project file held in the root folder of a cloud project's share; the id is the cloud
    /// project's id. The local copy lives in %TEMP%\ProjectShare\&lt;project id&gt;\.
    /// </summary>
    public class ProjectShareDocument : IProjectDocument
    {
        private const string Extension = ".PwdiProj";
        private readonly string _projectId;
        private string _name;
        private ProjectShare.File _file;

        public ProjectShareDocument(string connectProjectId, string projectName = null)
        {
            _projectId = connectProjectId;
            _name = projectName;
        }

        public string ID { get { return _projectId; } }

        /// <summary>
        /// The cloud project's name.
        /// </summary>
        public string Moniker
        {
            get
            {
                if (string.IsNullOrEmpty(_name))
                    _name = ConnectClient.ConnectClient.Instance.GetProjectInfo(_projectId)?.Name;
                return _name;
            }
        }

        /// <summary>
        /// The share's root folder: its id is the project's id.
        /// </summary>
        private Folder Root
        {
            get { return ConnectClient.ConnectClient.Instance.GetParticularProjectFolder(_projectId, _projectId); }
        }

        /// <summary>
        /// False with OK when the share answered but holds no project file; false with another
        /// code when the share could not be asked.
        /// </summary>
        public bool GetExist(out HttpStatusCode code)
        {
            var root = Root;
            if (root == null)
            {
                code = HttpStatusCode.NotFound;
                return false;
            }
            var file = root.GetFiles(out code).FirstOrDefault(f => f.Name.EndsWith(Extension, StringComparison.OrdinalIgnoreCase));
            if (code != HttpStatusCode.OK)
                return false;
            _file = file;
            return _file != null;
        }

        public bool Exists
        {
            get
            {
                HttpStatusCode code;
                return GetExist(out code);
            }
        }

        private ProjectShare.File ProjectFile
        {
            get
            {
                if (_file == null)
                {
                    HttpStatusCode code;
                    GetExist(out code);
                }
                return _file;
            }
        }

        public string ApplicationFilePath
        {
            get
            {
                var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ProjectShare", _projectId)).FullName;
                return Path.Combine(dir, _file != null ? _file.Name : Moniker + Extension);
            }
        }

        /// <summary>
        /// Locked by anyone.
        /// </summary>
        public bool LockedOnServer
        {
            get { return ProjectFile != null && ProjectFile.IsLocked; }
        }

        /// <summary>
        /// Locked by the signed-in user.
        /// </summary>
        public bool Locked
        {
            get { return ProjectFile != null && ProjectFile.IsLockedByMe; }
        }

        /// <summary>
        /// The user id of the lock holder; empty when the file is not locked.
        /// </summary>
        public string LockDetails
        {
            get { return ProjectFile == null ? "" : ProjectShareAPI.LockedBy(_projectId, ProjectFile.IdString); }
        }

        /// <summary>
        /// The project file's server record as it is now; null when there is no project file.
        /// </summary>
        public IFileInformation FileInfo
        {
            get
            {
                HttpStatusCode code;
                return GetExist(out code) ? _file.FileInfo : null;
            }
        }

        public string FolderOdmaId { get { return null; } }

        public DmsDocument AsDmsDocument()
        {
            return null;
        }

        public HttpStatusCode UpdateLocalCopy()
        {
            HttpStatusCode code;
            if (!GetExist(out code))
                return code == HttpStatusCode.OK ? HttpStatusCode.NotFound : code;
            return _file.DownloadTo(Path.GetDirectoryName(ApplicationFilePath)) == null ? HttpStatusCode.NotModified : HttpStatusCode.OK;
        }

        /// <summary>
        /// Locks the file on the share, then takes its latest content into a writable local copy.
        /// </summary>
        public HttpStatusCode Lock()
        {
            if (ProjectFile == null)
                return HttpStatusCode.NotFound;
            var code = ProjectFile.Lock();
            if (code != HttpStatusCode.OK)
                return code;
            code = UpdateLocalCopy();
            if (code == HttpStatusCode.OK)
                System.IO.File.SetAttributes(ApplicationFilePath, System.IO.File.GetAttributes(ApplicationFilePath) & ~FileAttributes.ReadOnly);
            return code;
        }

        /// <summary>
        /// The project file is written in place by the project, so nothing is left to flush.
        /// </summary>
        public HttpStatusCode SaveLocally()
        {
            return System.IO.File.Exists(ApplicationFilePath) ? HttpStatusCode.OK : HttpStatusCode.NotFound;
        }

        /// <summary>
        /// Uploads the local copy and frees the lock.
        /// </summary>
        public HttpStatusCode Unlock()
        {
            var code = UpdateServerCopy();
            return code != HttpStatusCode.OK ? code : ProjectFile.UnLock(new System.IO.FileInfo(ApplicationFilePath).Length);
        }

        /// <summary>
        /// Frees the lock, whoever holds it, without uploading.
        /// </summary>
        public HttpStatusCode Free()
        {
            return ProjectFile == null ? HttpStatusCode.NotFound : ProjectFile.UnLock(null);
        }

        /// <summary>
        /// Uploads the local copy and keeps the lock.
        /// </summary>
        public HttpStatusCode UpdateServerCopy()
        {
            return ProjectFile == null ? HttpStatusCode.NotFound : ProjectFile.UpdateFile(ApplicationFilePath);
        }

        /// <summary>
        /// Deletes the local copy.
        /// </summary>
        public HttpStatusCode Purge()
        {
            var path = ApplicationFilePath;
            if (System.IO.File.Exists(path))
            {
                System.IO.File.SetAttributes(path, FileAttributes.Normal);
                System.IO.File.Delete(path);
            }
            return HttpStatusCode.OK;
        }

        public HttpStatusCode Close()
        {
            _file = null;
            return HttpStatusCode.OK;
        }

        /// <summary>
        /// Uploads the saved local project file as the project file of the share, making the
        /// share's root folder first when the project has none.
        /// </summary>
        public HttpStatusCode Create()
        {
            var root = Root;
            if (root == null)
                return HttpStatusCode.NotFound;
            if (!root.Exist)
                ProjectShareAPI.CreateRootFolder(_projectId);
            HttpStatusCode code;
            _file = root.CreateFile(ApplicationFilePath, out code);
            return code;
        }

        /// <summary>
        /// Deletes the project file from the share.
        /// </summary>
        public HttpStatusCode Delete()
        {
            return ProjectFile == null ? HttpStatusCode.NotFound : ProjectFile.Delete();
        }
    }
}
