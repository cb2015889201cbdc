/*
 * Wraps one project-share folder, creating and renaming folders, checking that it exists and
 * listing or uploading files, each through ProjectShareAPI calls keyed by the project ID and this
 * folder's ID string. Children are built as new File and Folder objects that carry the same
 * project ID and client and point back to this folder as parent. CreateFolder and Rename turn
 * failures into null or false after reporting them, while CreateFile has no exception handler, so
 * an exception from the service reaches its caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Bentley.Connect.Client.API.V1;
using PwdiProjectPresentation.Messages;
using PwdiProjectPresentation.Utils;

namespace PwdiProjectPresentation.ProjectShare
{
    /// <summary>
    /// A folder in a project share. Child files and folders are fetched from the service on each
    /// enumeration.
    /// </summary>
    public class Folder : ProjectShareObject
    {
        private readonly PsFolder _psFolder;
        private readonly string _projectId;

        /// <summary>
        /// Built from service metadata, so Path can use the folder's stored service path.
        /// </summary>
        internal Folder(string projectId, ConnectClientAPI connectClient, PsFolder psFolder, Folder parent)
        {
            _psFolder = psFolder;
            _projectId = projectId;
            Name = psFolder.Name; 
            Id = psFolder.InstanceGuidId;
            ConnectClient = connectClient;
            Parent = parent;
        }

        /// <summary>
        /// Built from only an ID and name; _psFolder stays null for the object's whole life because
        /// the field is readonly, so Path always comes from the base class.
        /// </summary>
        internal Folder(string projectId, ConnectClientAPI connectClient, Guid instanceId, string name, Folder parent)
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
                // Without metadata there is no service path to resolve, so the base class path is
                // the fallback.
                return _psFolder != null 
                    ? CombinePathWitnName(ResolveProjectIdToNameInPath(_psFolder.Path))
                    : base.Path;
            }
        }

        public bool Exist { get { return ProjectShareAPI.FolderExist(_projectId, IdString); } }

        public Folder CreateFolder(string name, string description = null)
        {
            try
            {
                PsFolder psFolder;
                // psFolder is filled by the call and used only when the status signals success.
                var result = ProjectShareAPI.CreateFolder(_projectId, name, IdString, out psFolder, description);
                // Both OK and Created count as success, since the service may answer either one.
                if (result == HttpStatusCode.OK || result == HttpStatusCode.Created)
                    return new Folder(_projectId, ConnectClient, psFolder, this);
                // A failed status is shown to the user (true), while an exception is only logged
                // quietly (false).
                Ump.Provider.WriteError(LocalizedStrings.Folder_CreateFolder_Failed_to_create_the_folder_ + " " + ErrorUtils.ToErrorDescription(result, LocalizedStrings.Folder_CreateFolder_File), true);
                return null;
            }
            catch
            {
                Ump.Provider.WriteError("Failed to create the folder in:" + Path, false);
            }
            return null;
        }

        public bool Rename(string name, string description)
        {
            try
            {
                var result = ProjectShareAPI.RenameFolder(_projectId, name, IdString, description);
                // Rename accepts the same two success codes as CreateFolder and reports failures
                // the same way, shown for a bad status and logged quietly for an exception.
                if (result == HttpStatusCode.OK || result == HttpStatusCode.Created)
                    return true;
                Ump.Provider.WriteError(LocalizedStrings.Folder_Rename_Cannot_rename_the_folder_ + " " + ErrorUtils.ToErrorDescription(result, LocalizedStrings.Folder_Rename_Folder), true);
                return false;
            }
            catch
            {
                Ump.Provider.WriteError("Failed to rename the folder:" + Path, false);
            }
            return false;
        }

        public IEnumerable<File> GetFiles(out HttpStatusCode status)
        {
            // The query is deferred; each enumeration calls the service again and creates new File
            // objects.
            return ProjectShareAPI.GetFiles(_projectId, IdString, out status)
                .Select(sf => new File(_projectId, ConnectClient, sf, this));
        }

        /// <summary>
        /// The request status is discarded; callers that need it must use GetFiles.
        /// </summary>
        public IEnumerable<File> Files
        {
            get
            {
                HttpStatusCode status;
                return GetFiles(out status);
            }
        }

        public IEnumerable<Folder> GetFolders(out HttpStatusCode status)
        {
            // Each enumeration of the result builds new Folder objects, so two passes give
            // distinct instances for the same folders.
            return ProjectShareAPI.GetFolders(_projectId, IdString, out status)
                .Select(sf => new Folder(_projectId, ConnectClient, sf, this));
        }

        public IEnumerable<Folder> Folders
        {
            get
            {
                HttpStatusCode status;
                return GetFolders(out status);
            }
        }

        public File CreateFile(string localPath, out HttpStatusCode status, bool alowOverwrite = true)
        {
            // The uploaded file takes the local file's name, so "C:\work\a.dgn" is stored as
            // "a.dgn".
            return CreateFile(System.IO.Path.GetFileName(localPath), localPath, out status, alowOverwrite);
        }

        public File CreateFile(string name, string localPath, out HttpStatusCode status, bool alowOverwrite = true)
        {
            // Overwriting means updating the first file with the same name. If that update fails,
            // a new file is created instead, which can leave two files with that name.
            if (alowOverwrite)
            {
                // Files lists this folder through the service, and the name match is exact and
                // case-sensitive.
                var existingFile = Files.FirstOrDefault(file => file.Name == name);
                if (existingFile != null)
                {
                    // Any status other than OK, even Created, falls through to creating a new
                    // file.
                    if (existingFile.UpdateFile(localPath) == HttpStatusCode.OK)
                    {
                        status = HttpStatusCode.OK;
                        return existingFile;
                    }
                }
            }
            PsFile psFile;
            var r = ProjectShareAPI.CreateFile(_projectId, name, IdString, localPath, out psFile);

            if (r == HttpStatusCode.OK || r == HttpStatusCode.Created)
            {
                // Created is reported to the caller as OK, so the status alone does not show
                // whether a new file was made.
                status = HttpStatusCode.OK;
                return new File(_projectId, ConnectClient, psFile, this);
            }
            
            Ump.Provider.WriteError(LocalizedStrings.Folder_CreateFile_Cannot_create_document_ + " " + ErrorUtils.ToErrorDescription(r, LocalizedStrings.Folder_CreateFile_File), true);
            // The service's status is returned with a null file, after the error has been shown to
            // the user.
            status = r;
            return null;
        }
    }
}
