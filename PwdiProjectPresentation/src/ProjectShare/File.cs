/*
 * Represents one file of a project share, identified by project ID and instance GUID; its service
 * metadata is fetched on first use and cached. Downloading copies the blob into a folder as a
 * read-only file and skips the transfer when the local copy already matches. The match is judged
 * by the blob's MD5 or, when there is none, by a modification stamp kept in a _stamp subfolder.
 * DownloadTo retries once, with metadata refreshed from the parent folder's listing, when the
 * first attempt returns nothing. Locking, updating, deleting and custom properties pass straight
 * to ProjectShareAPI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Bentley.Connect.Client.API.V1;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using PwdiProjectPresentation.Messages;
using PwdiProjectPresentation.Utils;

namespace PwdiProjectPresentation.ProjectShare
{
    public class File : ProjectShareObject
    {
        private PsFile _psFile;
        private readonly string _projectId;

        internal File(string projectId, ConnectClientAPI connectClient, PsFile psFile, Folder parent)
        {
            _psFile = psFile;
            _projectId = projectId;
            Name = psFile.Name;
            Id = psFile.InstanceGuidId;
            ConnectClient = connectClient;
            Parent = parent;
        }

        /// <summary>
        /// This constructor leaves the metadata unset, so the first read of PsFile fetches it from
        /// the service.
        /// </summary>
        internal File(string projectId, ConnectClientAPI connectClient, Guid instanceId, string name, Folder parent)
        {
            _projectId = projectId;
            Id = instanceId;
            ConnectClient = connectClient;
            Parent = parent;
            Name = name;
        }

        public override string Path
        {
            get 
            {
                // Reading PsFile here may call the service. When metadata exists, project IDs in
                // the stored path are replaced by names before the file name is appended.
                return this.PsFile != null 
                    ? CombinePathWitnName(ResolveProjectIdToNameInPath(this.PsFile.Path)) 
                    : base.Path;
            }
        }

        public HttpStatusCode Delete()
        {
            return ProjectShareAPI.DeleteFile(_projectId, IdString);          
        }

        public string Url { get { return PsFile.AccessUrl; } }

        public IFileInformation FileInfo
        {
            get { return PsFile; }
        }

        private PsFile PsFile
        {
            // The first non-null result is cached; a null result leaves the field empty, so the
            // next read asks the service again.
            get { return _psFile ?? (_psFile = ProjectShareAPI.GetFile(_projectId, this.IdString)); }
        }

        public bool Exist { get { return ProjectShareAPI.FileExist(_projectId, this.IdString); } }

        private static bool AreFilesSameBySize(string fileName1, string fileName2)
        {
            if ((!System.IO.File.Exists(fileName1)) || (!System.IO.File.Exists(fileName2)))
                return false;

            var fileInfo1 = new FileInfo(fileName1);
            var fileInfo2 = new FileInfo(fileName2);
            return fileInfo1.Length == fileInfo2.Length;
        }

        private static bool AreFilesSame(string fileName1, string fileName2)
        {
            if (!AreFilesSameBySize(fileName1, fileName2))
                return false;

            int file1Byte;
            int file2Byte;

            using (var fs1 = System.IO.File.Open(fileName1, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var fs2 = System.IO.File.Open(fileName2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The loop ends at the first differing byte or when both streams return -1; equal
                // lengths make both streams reach the end together.
                do
                {
                    file1Byte = fs1.ReadByte();
                    file2Byte = fs2.ReadByte();
                } while ((file1Byte == file2Byte) && (file1Byte != -1));
            }

            return (file1Byte - file2Byte) == 0;
        }

        public string DownloadTo(string folder, string name = null)
        {
            var fileName = TryDownloadTo(folder, name);
            if (string.IsNullOrEmpty(fileName))
            {
                HttpStatusCode code;
                // The parent folder's listing gives fresh metadata for this ID, which replaces the
                // cached copy before the second attempt.
                var f = ProjectShareAPI.GetFiles(_projectId, Parent.IdString, out code).FirstOrDefault(fi => fi.InstanceId == IdString);
                if (f == null)
                {
                    Ump.Provider.WriteError("Cannot find the file:" + Path, false);
                    return null;
                }
                _psFile = f;
                return TryDownloadTo(folder, name);
            }
            return fileName;
        }

        private static string ComputeHashMd5(string filename)
        {
            using (var crypt = MD5.Create())
            using (var hashstream = System.IO.File.OpenRead(filename))
            {
                var hashBytes = crypt.ComputeHash(hashstream);
                return Convert.ToBase64String(hashBytes);
            }
        }

        private string GetFileStampName(string path)
        {
            var dir = System.IO.Path.GetDirectoryName(path);
            var fname = System.IO.Path.GetFileNameWithoutExtension(path);

            // Example: "C:\p\a.dgn" maps to "C:\p\_stamp\a.stamp", and the _stamp folder is
            // created if absent.
            dir = System.IO.Path.Combine(dir, "_stamp");
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            dir = System.IO.Path.Combine(dir, fname + ".stamp");
            return dir;
        }

        private string GetFileStamp(string path)
        {
            
            try
            {
                var name = GetFileStampName(path);
                if (System.IO.File.Exists(name))
                    return System.IO.File.ReadAllText(name);
            }
            catch
            {
            }
            // A missing or unreadable stamp gives null, which never equals a non-empty timestamp,
            // so the file is downloaded again.
            return null;

        }

        private static string CombineWithinFolder(string folder, string fileName)
        {
            var dest = System.IO.Path.Combine(folder, fileName);
            // The trailing separator stops a sibling such as C:\dl2 from passing as inside C:\dl.
            // An empty folder means the current directory.
            var baseFull = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                + System.IO.Path.DirectorySeparatorChar;
            var destFull = System.IO.Path.GetFullPath(dest);
            // Example: folder C:\dl with name ..\x resolves to C:\x, which lacks the prefix
            // C:\dl\, so the call throws; TryDownloadTo logs the error and returns null.
            if (!destFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
                throw new IOException("The file name resolves outside the target folder: " + fileName);
            return dest;
        }

        private bool SetFileStamp(string path, string timeStamp)
        {
            try
            {
                var name = GetFileStampName(path);
                System.IO.File.WriteAllText(name, timeStamp);
            }
            catch
            {
                return false;
            }
            return true;
        }


        public string TryDownloadTo(string folder, string name = null)
        {
            string tf = null;
            try
            {
                using (var webClient = new WebClient())
                {
                    var dest = CombineWithinFolder(folder, string.IsNullOrEmpty(name) ? Name : name);
                    if (System.IO.File.Exists(dest))
                    {
                        var cloudFile = new CloudBlockBlob(new Uri(Url));
                        cloudFile.FetchAttributes();
                        // Without a blob MD5, the stamp written at the last download decides; with
                        // one, the Base64 MD5 of the local file must match. When both the MD5 and
                        // the timestamp are missing, null is compared with a computed hash, so the
                        // file is downloaded.
                        if (cloudFile.Properties.ContentMD5 == null && !string.IsNullOrEmpty(PsFile.ModifiedTimeStamp))
                        {
                            if (GetFileStamp(dest) == PsFile.ModifiedTimeStamp)
                                return dest;
                        }
                        else if (cloudFile.Properties.ContentMD5 == ComputeHashMd5(dest))
                            return dest;
                    }

                    // Downloading to a temporary file first leaves an existing copy intact if the
                    // transfer fails.
                    tf = System.IO.Path.GetTempFileName();
                    webClient.DownloadFile(Url, tf);
                    if (System.IO.File.Exists(dest))
                        System.IO.File.SetAttributes(dest, System.IO.File.GetAttributes(dest) & ~FileAttributes.ReadOnly);
                    System.IO.File.Copy(tf, dest, true);
                    System.IO.File.Delete(tf);
                    System.IO.File.SetAttributes(dest, System.IO.File.GetAttributes(dest) | FileAttributes.ReadOnly);
                    // The stamp is written even when the blob has an MD5, so a later check by
                    // stamp has a value to compare.
                    this.SetFileStamp(dest, PsFile.ModifiedTimeStamp);
                    return dest;
                }
            }
            catch
            {
                // Any failure, including a path outside the folder, is logged and reported as
                // null, which DownloadTo treats as a reason to retry.
                if (tf != null) System.IO.File.Delete(tf);
                Ump.Provider.WriteError("Failed to download file:" + Path, false);
            }
            return null;
        }

        public HttpStatusCode Lock()
        {
            return ProjectShareAPI.Lock(_projectId, IdString);
        }

        public HttpStatusCode UnLock(long? fileSize = null)
        {
            return ProjectShareAPI.UnLock(_projectId, IdString, fileSize);
        }

        public HttpStatusCode UpdateFile(string filePath)
        {
            return ProjectShareAPI.UpdateFile(_projectId, IdString, filePath);
        }

        public bool IsLocked
        {
            get { return ProjectShareAPI.IsLocked(_projectId, IdString); }
        }

        public bool IsLockedByMe
        {
            get
            {
                // Without user information, the file counts as not locked by the current user.
                var userInfo = ConnectClient.GetUserInformation();
                if(userInfo == null) return false;
                return ProjectShareAPI.LockedBy(_projectId, IdString) == userInfo.UserId.ToString();
            }
        }

        public List<Utils.CustomProperty> GetProperties()
        {
            return PsFile.CustomProperties;
        }

        public HttpStatusCode SetCustomProperty(string name, string value)
        {

            var cp = PsFile.CustomProperties;

            // An existing property is updated in the cached list; otherwise a new one is appended.
            // The whole list is then sent to the service.
            var p = cp.FirstOrDefault(prop => prop.Name == name);
            if (p == null)
                cp.Add(new CustomProperty { Name = name, Value = value });
            else
                cp[cp.IndexOf(p)].Value = value;

            return ProjectShareAPI.UpdateCustomProperties(_projectId, IdString, cp);
        }
    }
}
