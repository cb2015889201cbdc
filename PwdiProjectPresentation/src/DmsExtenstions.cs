using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Bentley.Connect.Client.API;
using DmsApi;
using DmsApi.Interfaces;
using PwdiProject;
using PwdiProjectPresentation.Messages;
using PwdiProjectPresentationDms;

namespace PwdiProjectPresentation
{
    public static class DmsExtenstions
    {
        /// <summary>
        /// Gets the file name from moniker
        /// </summary>
        /// <param name="moniker">The moniker.</param>
        /// <returns></returns>
        public static string GetFileName(this string moniker)
        {
            // Text after the last backslash is the file name, and a query part from the first "?"
            // is dropped. With no backslash, LastIndexOf gives -1, so the name starts at 0. For
            // example "C:\a\b.dgn?x=1" gives "b.dgn".
            var begin = moniker.LastIndexOf("\\", StringComparison.Ordinal) + 1;
            var length = moniker.IndexOf("?", StringComparison.Ordinal) < 0
                ? moniker.Length - begin
                : moniker.IndexOf("?", StringComparison.Ordinal) - begin;
            return moniker.Substring(begin, length);
        }

        // Determines whether the path is versioned and returns the appropriate name
        public static string GetVersionName(this string odmaid)
        {
            var latest = Dms.Provider.DocumentInfo.GetLatestVersion(odmaid);
            var version = Dms.Provider.DocumentInfo.GetVersion(odmaid);

            // When the id already points at the latest version, no name is shown and the result is
            // an empty string.
            if (latest == version)
            {
                return "";
            }
            // A non-latest entry with no version label is reported as "Initial".
            return string.IsNullOrEmpty(version) ? "Initial" : version;
        }

        public static string GetProjectSharePath(this string path)
        {
            // Everything from the first "/" is kept under the localized share and home roots. With
            // no "/", the home root alone is used. Forward slashes are then turned into
            // backslashes.
            var index = path.IndexOf("/");
            var href = LocalizedStrings.ProjectWiseShare + "/" + LocalizedStrings.Home +
                       (index == -1 ? "/" : path.Substring(index));
            return href.Replace("/", @"\");
        }

        // Determines whether the path is versioned and returns the appropriate name
        public static string GetVersionSuffix(this string odmaid)
        {
            var suffix = GetVersionName(odmaid);
            // The suffix is " (name)" only for a non-latest version, so the latest version gets no
            // suffix at all.
            return !string.IsNullOrEmpty(suffix) ? string.Format(" ({0})", suffix) : string.Empty;
        }

        /// <summary>
        /// Gets the folder from the PW repository
        /// </summary>
        /// <param name="pi">The pi.</param>
        /// <returns></returns>
        public static Folder GetFolder(this ProjectFolder pi)
        {
            // Returns null unless the folder is mapped into a ProjectWise repository. For that
            // repository type, RepositoryId is the folder's ODMA id.
            if (pi.MappedRepositoryFolder == null || pi.MappedRepositoryFolder.Repository.RepositoryType != RepositoryType.DMS)
            {
                return null;
            }

            return new Folder(pi.MappedRepositoryFolder.RepositoryId, Dms.Provider);
        }

        public static ProjectShare.Folder GetShareFolder(this ProjectFolder pi)
        {
            // Returns null unless the folder is mapped to a project share. RepositoryId is then
            // the share folder id within the Connect project.
            if (pi.MappedRepositoryFolder == null || pi.MappedRepositoryFolder.Repository.RepositoryType != RepositoryType.ProjectShare)
            {
                return null;
            }

            return ConnectClient.ConnectClient.Instance.GetParticularProjectFolder(pi.Project.ConnectProjectId, pi.MappedRepositoryFolder.RepositoryId);
        }

        public static string GetPwFolderOdmaid(this ProjectFolder pi)
        {
            if (pi.MappedRepositoryFolder == null || pi.MappedRepositoryFolder.Repository.RepositoryType != RepositoryType.DMS)
            {
                return null;
            }
            return pi.MappedRepositoryFolder.RepositoryId;
        }

        public static string GetLocalFolder(this ProjectFolder f)
        {
            if (f.MappedRepositoryFolder != null
                && f.MappedRepositoryFolder.RepositoryId != null
                && f.MappedRepositoryFolder.Repository.RepositoryType == RepositoryType.Local)
            {
                return f.MappedRepositoryFolder.RepositoryId;
            }
            return null;
        }

        /// <summary>
        /// Builds the human readable path to the folder for the help
        /// </summary>
        /// <param name="pi"></param>
        /// <returns>Project folder path</returns>
        public static string GetPresentationPath(this ProjectFolder pi)
        {
            // PresentationPath is used as returned, then this folder is appended as the last
            // segment. It needs at least one element, which the Add guarantees, because Aggregate
            // without a seed throws on an empty sequence.
            var path = pi.PresentationPath;
            path.Add(pi);
            return LocalizedStrings.Project + " " + pi.Project.Name + ": " + path.Select(f => f.Name).Aggregate((current, next) => current + "\\" + next);
        }

        /// <summary>
        /// Gets the project share cache path from the file in the project
        /// </summary>
        /// <param name="folderId"></param>
        /// <returns></returns>
        private static string GetProjectShareCachePath(string folderId)
        {
            // The cache lives at %TEMP%\ProjectShare\<folderId>\ and both levels are created on
            // demand. The trailing backslash lets callers append a file name directly.
            var localPath = Path.GetTempPath();

            localPath = Path.Combine(localPath, "ProjectShare");
            if (!Directory.Exists(localPath))
            {
                Directory.CreateDirectory(localPath);
            }

            localPath = Path.Combine(localPath, folderId);
            if (!Directory.Exists(localPath))
            {
                Directory.CreateDirectory(localPath);
            }

            localPath += "\\";
            return localPath;
        }

        /// <summary>
        /// Gets the path to either a locally accessible folder mapped or a local copy of the remote content
        /// </summary>
        /// <param name="f">The f.</param>
        /// <param name="checkExistance"></param>
        /// <returns></returns>
        public static string GetLocalPath(this ProjectFolder f, bool checkExistance = true)
        {
            // Each repository type resolves differently. Local returns the mapped path itself,
            // ProjectWise returns the working directory after a login, and project share returns
            // the temp cache folder. Any failure returns null.
            if (f.MappedRepositoryFolder == null || f.MappedRepositoryFolder.RepositoryId == null)
            {
                return null;
            }

            if (f.MappedRepositoryFolder.Repository.RepositoryType == RepositoryType.Local)
            {
                return f.MappedRepositoryFolder.RepositoryId;
            }

            if (f.MappedRepositoryFolder.Repository.RepositoryType == RepositoryType.DMS)
            {
                var conn = Dms.Provider.GetConnectionByFolder(f.MappedRepositoryFolder.RepositoryId);
                if (conn == null)
                {
                    return null;
                }

                // The login is tried once. Success is then checked again, because Login may leave
                // the connection logged out.
                if (!conn.IsLoggedIn)
                {
                    conn.Login();
                }

                if (!conn.IsLoggedIn)
                {
                    return null;
                }

                var folderRef = new Folder(f.MappedRepositoryFolder.RepositoryId, Dms.Provider);
                // An empty folder name is taken to mean the id did not resolve in the repository.
                if (string.IsNullOrEmpty(folderRef.Name))
                {
                    return null;
                }

                // using the convential PW local location
                return folderRef.WorkdirPath;
            }

            // try using share, hide the exception in case share is not available
            if (f.MappedRepositoryFolder.Repository.RepositoryType == RepositoryType.ProjectShare)
            {
                try
                {
                    var folderRef = ConnectClient.ConnectClient.Instance.GetParticularProjectFolder(f.Project.ConnectProjectId, f.MappedRepositoryFolder.RepositoryId);
                    if (folderRef == null)
                    {
                        return null;
                    }

                    // When checkExistance is false, the cache path is returned even if the remote
                    // folder is reported missing. The item lookup below relies on this to get a
                    // download target.
                    if (checkExistance && !folderRef.Exist)
                    {
                        return null;
                    }

                    // using ConnectClient cache
                    return GetProjectShareCachePath(f.MappedRepositoryFolder.RepositoryId);
                }
                catch
                {
                    Ump.Provider.WriteError("Cannot resolve project share folder", false);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the path to either a locally accessible file or a local copy of the remote file
        /// </summary>
        /// <param name="pi">The pi.</param>
        /// <param name="updateLocalCopy">Controls if the file is going to be downloaded to local file system if possible</param>
        /// <returns></returns>
        public static string GetLocalPath(this ProjectItem pi, bool updateLocalCopy = true)
        {
            var fullPath = "";

            // Failures here return an empty string, never null. The result is non-empty only when
            // the file exists on disk after resolution.
            if (pi.Document == null)
            {
                return fullPath;
            }

            if (pi.Document.Repository.RepositoryType == RepositoryType.DMS)
            {
                IConnection conn = null;

                try
                {
                    conn = Dms.Provider.GetConnectionByDocument(pi.Document.RepositoryId);
                }
                catch
                {
                    // Cannot even resolve the connection, proceed to open the doc
                }

                // Operation on offline connection
                if (conn == null || !conn.IsLoggedIn || Dms.Provider.ActiveConnection == null ||
                    Dms.Provider.ActiveConnection.Datasource != conn.Datasource)
                {
                    if (!updateLocalCopy)
                    {
                        // Offline connection, no local copy, refuse to download
                        return "";
                    }

                    // The doc is remote, no connection, open it first, then get local copy
                    if (conn != null && !conn.IsLoggedIn && !conn.Login())
                    {
                        return "";
                    }

                    var ro = true;
                    if (Dms.Provider.Document.Open(pi.Document.RepositoryId, OpenDocumentMode.UpdateVersion, ref fullPath, ref ro))
                    {
                        return fullPath;
                    }
                }

                // Getting local copy
                if (updateLocalCopy)
                {
                    // call with update flags == 0 - open the document locally if it is not checked-out
                    if (!Dms.Provider.Document.UpdateLocalCopy(pi.Document.RepositoryId, UpdateDocumentFlags.None, out fullPath))
                    {
                        // as last resort check out the file and if readonly (legacy) - get the local copy
                        var ro = true;
                        if (Dms.Provider.Document.Open(pi.Document.RepositoryId, OpenDocumentMode.UpdateVersion, ref fullPath, ref ro))
                        {
                            return fullPath;
                        }
                    }
                }
                else
                {
                    // Without updateLocalCopy, only the expected local path is computed. No
                    // download happens, so the file may not exist yet.
                    fullPath = Dms.Provider.PathFromOdmaId(pi.Document.RepositoryId);
                }
            }
            else if (pi.Document.Repository.RepositoryType == RepositoryType.Local)
            {
                fullPath = pi.Document.RepositoryPath;
            }
            else if (pi.Document.Repository.RepositoryType == RepositoryType.ProjectShare)
            {
                var pFolder = ConnectClient.ConnectClient.Instance.GetParticularProjectFolder(pi.ParentFolder.Project.ConnectProjectId, pi.Document.ParentRepositoryId);
                if (pFolder == null)
                {
                    return "";
                }

                // Asks for the parent folder's cache path without the existence check. An empty
                // result means the parent mapping could not be resolved, so the cache is keyed by
                // the document's own parent id instead.
                var localPath = GetLocalPath(pi.ParentFolder, false);
                if (string.IsNullOrEmpty(localPath))
                {
                    if (!pFolder.Exist)
                    {
                        return "";
                    }

                    var candidateFiles = pFolder.Files;
                    // The file is matched by id first and then by original name, so a file that
                    // was renamed or replaced on the share can still be found.
                    var pFile = candidateFiles.FirstOrDefault(f => f.IdString == pi.Document.RepositoryId);
                    if (pFile == null)
                    {
                        // since we have the id if it cannot be resolved, let's try the name
                        Ump.Provider.WriteWarning(string.Format("Cannot resolve the file by Id for '{0}'", pi.Name), false);
                        pFile = candidateFiles.FirstOrDefault(f => f.Name == pi.Document.OriginalName);
                        if (pFile == null)
                        {
                            return "";
                        }
                    }

                    try
                    {
                        localPath = GetProjectShareCachePath(pi.Document.ParentRepositoryId);
                    }
                    catch
                    {
                        return "";
                    }

                    fullPath = pFile.DownloadTo(localPath);
                    if (File.Exists(fullPath))
                    {
                        return fullPath;
                    }
                    return "";
                }

                // Without updateLocalCopy this is only the expected cached path. The final
                // File.Exists check decides whether it is returned.
                fullPath = Path.Combine(localPath, pi.Name);
                if (updateLocalCopy)
                {
                    var candidateFiles = pFolder.Files;
                    var pFile = candidateFiles.FirstOrDefault(f => f.IdString == pi.Document.RepositoryId);
                    if (pFile == null)
                    {
                        // since we have the id if it cannot be resolved, let's try the name
                        Ump.Provider.WriteWarning(string.Format("Cannot resolve the file by Id for '{0}'", pi.Name), false);
                        pFile = candidateFiles.FirstOrDefault(f => f.Name == pi.Document.OriginalName);
                        if (pFile == null)
                        {
                            return "";
                        }
                    }

                    fullPath = pFile.DownloadTo(localPath, pi.Name);
                }
            }

            if (!File.Exists(fullPath))
            {
                fullPath = "";
            }

            return fullPath;
        }


        /// <summary>
        /// Imports the file to the PW repository
        /// </summary>
        /// <param name="f">The f.</param>
        /// <param name="sourceFileName">Name of the source file.</param>
        /// <param name="unlock">Indicates if unlock should be performed after creation</param>
        /// <returns></returns>
        public static string ImportFile(this Folder f, string sourceFileName, bool unlock = true)
        {
            var pw_name = Path.GetFileName(sourceFileName);
            // Create can rewrite pw_name into the document's local working path. The source is
            // then copied over that path unless the two already point at the same file, compared
            // case-insensitively.
            var odmaid = Dms.Provider.Document.Create(f, pw_name, ref pw_name, pw_name);
            if (string.IsNullOrEmpty(odmaid))
            {
                return "";
            }

            try
            {
                if (Path.GetFullPath(pw_name).ToLower() != Path.GetFullPath(sourceFileName).ToLower())
                {
                    File.Copy(sourceFileName, pw_name, true);
                }
            }
            catch
            {
                Ump.Provider.WriteError(
                    string.Format(LocalizedStrings.DmsExtensions_ImportFileCreateVersion_Failed_to_overwrite_the_existing_document_while_import_for__0,
                        pw_name));
                Dms.Provider.Document.Delete(odmaid);
                return "";
            }

            // When unlock is false, the new document stays locked for the caller.
            if (unlock)
            {
                Dms.Provider.Document.UnLock(odmaid);
            }

            return odmaid;
        }


        /// <summary>
        /// Imports the file to the PW repository
        /// </summary>
        /// <param name="f">The f.</param>
        /// <param name="sourceFileName">Name of the source file.</param>
        /// <param name="versionCreated">The version created.</param>
        /// <param name="allowCreateVersion">if set to <c>true</c> [allow create version].</param>
        /// <param name="unlock">Indicates if unlock should be performed after creation</param>
        /// <param name="versionName">Version label to use (if null or empty string then autonumbering will be used</param>
        /// <returns></returns>
        public static string ImportFileCreateVersion(this Folder f, string sourceFileName, out string versionCreated, bool allowCreateVersion, bool unlock = true, string versionName = null)
        {
            using (new ScopesLogger())
            {
                var odmaid = FindDocument(f, Path.GetFileName(sourceFileName));
                versionCreated = null;

                if (string.IsNullOrEmpty(odmaid))
                {
                    odmaid = ImportFile(f, sourceFileName, unlock);
                }
                else
                {
                    // we always purge the document, since the version most likely was created by the model itself
                    // ideally it should never happen, but this way the user explicitly specifies there is no need for a version
                    var temp = Path.GetTempFileName();
                    File.Delete(temp);
                    var existing = Dms.Provider.PathFromOdmaId(odmaid);
                    // Set when temp holds the document's own working copy, which failures put back.
                    var restore = false;

                    if (Path.GetFullPath(sourceFileName).ToLower() != Path.GetFullPath(existing).ToLower())
                    {
                        File.Copy(sourceFileName, temp);
                        sourceFileName = existing;
                    }
                    else
                    {
                        restore = true;
                        // moving the file to the new location, if the move operation fails the copy is created instead
                        // since undo requires local copy
                        try
                        {
                            File.Move(sourceFileName, temp);
                        }
                        catch
                        {
                            Dms.Provider.WriteError("Cannot move the file to temporary location, using copy instead");
                            try
                            {
                                File.Copy(sourceFileName, temp);
                            }
                            catch
                            {
                                Dms.Provider.WriteError("Cannot copy the file to temporary location, using copy instead");
                                return null;
                            }
                        }
                    }

                    // The order matters. Purge and lock come first, then the optional version, and
                    // the new content is written into place only after versioning.
                    Dms.Provider.Document.Purge(odmaid);

                    if (!Dms.Provider.Document.Lock(odmaid))
                    {
                        Ump.Provider.WriteError(
                            string.Format(LocalizedStrings.DmsExtensions_ImportFileCreateVersion_Cannot_lock_existing_document_while_import_for__0, sourceFileName));
                        if (restore)
                        {
                            File.Delete(sourceFileName);
                            File.Move(temp, sourceFileName);
                        }
                        return null;
                    }

                    if (allowCreateVersion)
                    {
                        string res = Dms.Provider.Document.CreateVersion(odmaid, string.IsNullOrEmpty(versionName)? null:versionName);

                        if (string.IsNullOrEmpty(res))
                        {
                            Ump.Provider.WriteError(
                                string.Format(LocalizedStrings.DmsExtensions_ImportFileCreateVersion_Failed_to_create_version_while_import_for__0,
                                    sourceFileName));
                            // On failure the document is unlocked, the working copy moved to temp
                            // is put back, and null is returned.
                            Dms.Provider.Document.UnLock(odmaid, true);
                            if (restore)
                            {
                                File.Delete(sourceFileName);
                                File.Move(temp, sourceFileName);
                            }
                            return null;
                        }

                        versionCreated = res;
                    }

                    try
                    {
                        File.Delete(sourceFileName);
                        File.Move(temp, sourceFileName);
                    }
                    catch
                    {
                        Ump.Provider.WriteError(
                            string.Format(LocalizedStrings.DmsExtensions_ImportFileCreateVersion_Failed_to_overwrite_the_existing_document_while_import_for__0,
                                sourceFileName));
                        Dms.Provider.Document.UnLock(odmaid, true);
                        return null;
                    }

                    // The document is reset to the first state of the folder workflow, but only
                    // when it currently sits in a different known state. A null current state is
                    // left as it is.
                    var pwWorkflows = Dms.Provider.ActiveConnection.Workflows;

                    // This is the point of workflow initiation
                    var workflow = Dms.Provider.Workflow.GetFolderWorkflow(f.OdmaId, pwWorkflows);
                    if (workflow != null)
                    {
                        var states = Dms.Provider.Workflow.GetWorkflowStates(workflow);
                        if (states.Any())
                        {
                            var state = Dms.Provider.Workflow.GetDocumentWorkflowState(odmaid, states);
                            // states[0] is taken as the workflow's initial state.
                            if (state != null && state.Id != states[0].Id)
                            {
                                // After this step the document is reset to the inittial management state of the workflow
                                Dms.Provider.Workflow.SetDocumentState(odmaid, states[0], string.Empty);
                            }
                        }
                    }

                    if (unlock)
                    {
                        Dms.Provider.Document.UnLock(odmaid, true);
                    }
                }
                return odmaid;
            }
        }

        public static string PublishFile(this ProjectFolder pf, string sourceFileName, out string versionCreated, bool unlock = true, string versionName = null)
        {
            if (pf.MappedRepositoryFolder == null || pf.MappedRepositoryFolder.Repository.RepositoryType != RepositoryType.DMS)
            {
                versionCreated = null;
                return null;
            }

            Dms.Provider.WriteInfo(string.Format("#Publishing: {0}", sourceFileName));
            // CreateVersionsOnPublish decides whether a new version is created or the existing
            // document is simply overwritten.
            return ImportFileCreateVersion(GetFolder(pf), sourceFileName, out versionCreated, pf.CreateVersionsOnPublish, unlock, versionName);
        }

        /// <summary>
        /// Uplaods the file to the share, either creating a version of an existing file or new file altogether.
        /// </summary>
        /// <param name="pf">The pf.</param>
        /// <param name="sourceFileName">Name of the source file.</param>
        /// <returns></returns>
        public static ProjectShare.File PublishFileToShare(this ProjectFolder pf, string sourceFileName)
        {
            if (pf.MappedRepositoryFolder == null)
            {
                return null;
            }

            Dms.Provider.WriteInfo(string.Format("#Publishing: {0}", sourceFileName));

            if (pf.MappedRepositoryFolder.Repository.RepositoryType != RepositoryType.ProjectShare)
            {
                return null;
            }

            var project = GetShareFolder(pf);
            if (project == null)
            {
                return null;
            }

            HttpStatusCode code;
            // The last argument is the negation of CreateVersionsOnPublish. When versions are off,
            // it asks the share to overwrite the file in place.
            return project.CreateFile(sourceFileName, out code, !pf.CreateVersionsOnPublish);
        }

        /// <summary>
        /// Finds the the name of the next available file
        /// </summary>
        /// <param name="pf">The project folder</param>
        /// <param name="initialFileName">The initial propopsed local file name</param>
        /// <returns>Fist available file name to be used for publishing</returns>
        public static string GetNextAvaliableNameOnShare(this ProjectFolder pf, string initialFileName)
        {
            if (pf.MappedRepositoryFolder == null)
            {
                return null;
            }

            if (pf.MappedRepositoryFolder.Repository.RepositoryType != RepositoryType.ProjectShare)
            {
                return null;
            }

            var folder = GetShareFolder(pf);
            if (folder == null)
            {
                return null;
            }

            var filenameWithoutExt = Path.GetFileNameWithoutExtension(initialFileName);
            // The prefix filter keeps the probe to one listing of the folder. Suffixed names such
            // as "a(1).dgn" all share the "a" prefix.
            var probeContent = folder.Files.Where(f => f.Name.StartsWith(filenameWithoutExt)).ToList();

            // If there is no file starting with the file name then we cool
            if (!probeContent.Any())
            {
                return initialFileName;
            }

            // If there is a file exactly the same use the next avaliable suffix name
            var ext = Path.GetExtension(initialFileName);
            var result = probeContent.FirstOrDefault(f => f.Name == filenameWithoutExt + ext);
            if (result == null)
            {
                return initialFileName;
            }

            var dir = Path.GetDirectoryName(initialFileName);
            // For "a.dgn" already taken, this tries "a(1).dgn", then "a(2).dgn", up to
            // "a(999).dgn". If all are taken, the original name is returned unchanged.
            for (var i = 1; i < 1000; i++)
            {
                var nameToProbe = filenameWithoutExt + "(" + i + ")" + ext;
                result = probeContent.FirstOrDefault(f => f.Name == nameToProbe);
                if (result == null)
                {
                    // The directory of the proposed local file is kept and only the file name is
                    // changed.
                    return Path.Combine(dir, nameToProbe);
                }
            }
            return initialFileName;
        }

        /// <summary>
        /// Finds the original document in the folder given the initial name
        /// </summary>
        /// <param name="f"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string FindDocument(this Folder f, string filename)
        {
            var versioned = Dms.Provider.Folder.FindDocument(f.OdmaId, filename);
            if (versioned.Count == 0)
            {
                return null;
            }

            if (versioned.Count == 1)
            {
                return versioned[0];
            }

            // When several documents match the name, the first non-version entry is returned. If
            // all the matches are versions, null is returned.
            foreach (var odmaid in versioned.Where(odmaid => !IsVersion(odmaid)))
            {
                return odmaid;
            }

            return null;
        }

        public static bool IsVersion(this string odmaid)
        {
            var latest = Dms.Provider.DocumentInfo.GetLatestVersion(odmaid);
            var version = Dms.Provider.DocumentInfo.GetVersion(odmaid);
            return latest != version;
        }


        public static bool IsAssociatedWithConnect(this PwdiProject.Project project)
        {
            return (!string.IsNullOrEmpty(project.ConnectProjectId));
        }

        public static bool LooksLikeDmsPath(this string sPath)
        {
            const string projectWiseLocalPathPattern =
                @"^.+\\((dms\d{5})|(d\d{7}))(\\ver\d{5})?\\[^\\]+$";

            return new Regex(projectWiseLocalPathPattern, RegexOptions.IgnoreCase).IsMatch(sPath);
        }

        public static bool LooksLikeDmsVersionPath(this string sPath)
        {
            const string projectWiseLocalPathPattern =
                @"^.+\\((dms\d{5})|(d\d{7}))(\\ver\d{5})\\[^\\]+$";

            return new Regex(projectWiseLocalPathPattern, RegexOptions.IgnoreCase).IsMatch(sPath);
        }

        public static bool IsRevitServerItem(this ProjectItem pi)
        {
            return pi.Document != null && pi.Document.Repository.RepositoryType == RepositoryType.Rs;
        }

        /// <summary>
        /// Gets the share point or UNC path given a mapped drive path
        /// </summary>
        /// <param name="mappedDrivePath"></param>
        /// <returns></returns>
        public static string GetNetworkPathFromMappedDrivePath(this string mappedDrivePath)
        {
            try
            {
                if (mappedDrivePath == null)
                {
                    return mappedDrivePath;
                }

                // Not a drive 
                if (mappedDrivePath.StartsWith(@"\\"))
                {
                    return mappedDrivePath;
                }
                mappedDrivePath = System.IO.Path.GetFullPath(mappedDrivePath);

                string pathRoot = System.IO.Path.GetPathRoot(mappedDrivePath);

                if (mappedDrivePath.Length < pathRoot.Length)
                {
                    return mappedDrivePath;
                }

                string unresolvedPath = mappedDrivePath.Substring(pathRoot.Length);
                if (pathRoot.Length < 2 || pathRoot[1] != ':')
                {
                    return mappedDrivePath;
                }

                var driveName = pathRoot.TrimEnd(new[] { '\\' });
                driveName = driveName.TrimEnd(new[] { '/' });

                var sb = new StringBuilder(256);
                var size = sb.Capacity;

                // The buffer is 256 characters. A longer remote name makes the call return
                // non-zero, and the path is then treated as not being a network drive.
                var isNetworkDrive = WNetGetConnection(driveName, sb, ref size) == 0;

                if (!isNetworkDrive)
                {
                    return mappedDrivePath;
                }
                var networkPath = sb.ToString();
                return System.IO.Path.Combine(networkPath, unresolvedPath);
            }
            catch
            {
                Dms.Provider.WriteError("Error while path resolution for:" + mappedDrivePath);
            }
            return mappedDrivePath;
        }


        // mpr.dll can help in resolving the native network path
        [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WNetGetConnection(
            [MarshalAs(UnmanagedType.LPTStr)] string localName,
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
            ref int length);

        /// <summary>
        /// Exception from Connect client is too technical, this extension tries to extract the more user friendly message
        /// </summary>
        /// <param name="ex">The exception</param>
        /// <returns></returns>
        public static string GetUserErrorMessage(this ConnectClientAPIException ex)
        {
            var beg = "\"errorMessage\":\"";
            // The first "errorMessage":"..." value in Detail is taken, ending at the next quote,
            // so an escaped quote inside it cuts the message short. Message is the fallback.
            var beginning = ex.Detail.IndexOf(beg);
            if (-1 == beginning)
            {
                return ex.Message;
            }

            beginning += beg.Length;

            var end = ex.Detail.IndexOf("\"", beginning);
            if (-1 == end)
            {
                return ex.Message;
            }

            return ex.Detail.Substring(beginning, end - beginning);
        }
    }
}
