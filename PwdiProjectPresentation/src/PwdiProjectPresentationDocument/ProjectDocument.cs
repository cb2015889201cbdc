/*
 * Ties a loaded project file to its storage document, which is either a DMS document named by an
 * odmaid or a share document. It also keeps a table of local copies or symbolic links that place
 * project items in their folders' mapped locations. The Document property opens the storage
 * document on first use and builds that table. BeginUpdate locks the document and reloads the
 * project. EndUpdate either saves and unlocks, or frees, refreshes and reloads. Reload refreshes
 * the local copy and raises ProjectReloaded. GetMappedPath and CreateItemCopy resolve one item,
 * and Close and ReinitialiseDocumentMapping tear the table down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using PwdiProject;
using PwdiProjectPresentation;
using PwdiProjectPresentation.Messages;
using ProjectStorage = PwdiProjectPresentation.ProjectStorage;
using Utils = PwdiProjectPresentation.Utils;

namespace PwdiProjectPresentationDocument
{
    /// <summary>
    /// Passes the reloaded document and the Guid-keyed object table returned by Project.Load to
    /// ProjectReloaded handlers.
    /// </summary>
    public class ProjectReloadedEventArgs : EventArgs
    {
        public ProjectDocument ProjectDocument { get; set; }
        public Dictionary<Guid, PwdiProject.NamedObject> Objects { get; set; }
    }
    public class ProjectDocument
    {
        private string _odmaid = null;

        [Browsable(false)]
        public string Odmaid
        {
            get { return _odmaid; }
            // A new id drops the cached storage document, so the Document getter reopens it for
            // that id. Assigning the same id keeps the cache.
            private set {
                if (_odmaid == value)
                    return;
                _odmaid = value;
                _document = null;
            }
        }
        public DateTime LastTimeReloaded { get; private set; }
        public bool IsConnected
        {
            // Non-DMS ids always count as connected. A DMS id needs a connection from the provider
            // that exists and is logged in.
            get
            {
                if (!_odmaid.IsOdmaid())
                    return true;
                var dmsc = PwdiProjectPresentationDms.Dms.Provider.GetConnectionByDocument(_odmaid);
                return dmsc != null && dmsc.IsLoggedIn;
            }
        }
        public bool IsProjectWiseHosted
        {
            get
            {
                return Odmaid.IsOdmaid();
            }
        }
        /// <summary>
        /// Set only by the Document getter, when no storage document can be built while connected.
        /// After that, Reload returns NotFound.
        /// </summary>
        public bool IsDeleted { get; private set; }
        public event EventHandler<ProjectReloadedEventArgs> ProjectReloaded;
        private string _documentPath = "";

        [Browsable(false)]
        public ProjectStorage.IProjectDocument Document
        {
            // Builds the storage document lazily, on first access or after the id changes. For a
            // DMS id that is not connected, the document is first opened read-only through the
            // provider, then wrapped from the odmaid. Any other id is wrapped as a share document,
            // which is never null here. A null result while connected marks the project deleted
            // and skips mapping. A null result while disconnected is not cached, so the next
            // access tries again.
            get
            {
                string path = null;
                if (_document == null)
                {
                    if (IsProjectWiseHosted)
                    {
                        if (!IsConnected)
                        {
                            bool reConfirmNeeded = true;
                            // path and reConfirmNeeded are passed by reference, and their returned
                            // values are not read afterwards.
                            PwdiProjectPresentationDms.Dms.Provider.Document.Open(Odmaid, DmsApi.OpenDocumentMode.ReadOnly, ref path, ref reConfirmNeeded);
                        }
                        var dmsDocument = DmsApi.Storage.DmsDocument.FromOdmaid(PwdiProjectPresentationDms.Dms.Provider, Odmaid);
                        _document = dmsDocument == null ? null : new ProjectStorage.PwProjectDocument(dmsDocument);
                    }
                    else
                    {
                        _document = new ProjectStorage.ProjectShareDocument(Odmaid, null);
                    }
                    if (_document == null && IsConnected)
                    {
                        IsDeleted = true;
                        return _document;
                    }
                    // Runs with warning visibility off, so duplicate-link and folder messages are
                    // logged but not shown to the user.
                    if (!InitialiseDocumentMapping(false))
                        Ump.Provider.WriteWarning(LocalizedStrings.ProjectDocument_Document_Failed_to_initialise_mapping, true);
                }
                return _document;
            }
        }
        /// <summary>
        /// Cached storage document. It is null until first opened and is reset by every change of
        /// Odmaid.
        /// </summary>
        private ProjectStorage.IProjectDocument _document;
        /// <summary>
        /// Reads only the document's ID, application file path and lock flag; the Document getter
        /// later opens its own instance. Odmaid and Project must be set before
        /// InitialiseDocumentMapping, which compares datasources against Odmaid and walks the
        /// project's items.
        /// </summary>
        internal ProjectDocument(ProjectStorage.IProjectDocument document)
        {
            Odmaid = document.ID;
            var project = new Project(document.ApplicationFilePath);
            project.Load();
            Project = project;
            InitialiseDocumentMapping();
            CheckedOut = document.Locked;
        }
        /// <summary>
        /// Restores a project from a saved id and overrides the loaded name with the stored one. No
        /// mapping is built here. When UpdateProjectOnOpen is set, Reload opens the document
        /// through the getter, and that builds the mapping once.
        /// </summary>
        internal ProjectDocument(ProjectId pid)
        {
            Odmaid = pid.Odmaid;
            var project = new Project(pid.Path);
            project.Load();
            project.Name = pid.Name;
            Project = project;
            CheckedOut = false;
            if(project.UpdateProjectOnOpen)
                Reload(true);
        }
        [Browsable(false)]
        public Project Project { get { return _project; } private set { _project = value; } }
        /// <summary>
        /// While the stored path is empty, this falls back to the storage document's moniker, and
        /// reading it may open the document.
        /// </summary>
        public string DocumentPath
        {
            get
            {
                if (string.IsNullOrEmpty(_documentPath) && Document != null)
                    return Document.Moniker;
                return _documentPath;
            }
        }
        public string Name { get { return _project.Name; } }
        public string Description { get { return _project.Description; } }
        private PwdiProject.Project _project;
        /// <summary>
        /// True after a successful BeginUpdate until EndUpdate's unlock or free returns OK. A
        /// project built from a storage document starts with that document's lock flag.
        /// </summary>
        public bool CheckedOut { get; private set; }

        /// <summary>
        /// Returns NotFound when no storage document is available. A lock status other than OK is
        /// returned with state unchanged. On OK the project is marked checked out, reloaded from
        /// its file, its mapping rebuilt, and handlers are notified.
        /// </summary>
        public System.Net.HttpStatusCode BeginUpdate()
        {
            if (Document == null)
                return System.Net.HttpStatusCode.NotFound;
            var hsc = Document.Lock();
            if (hsc != System.Net.HttpStatusCode.OK)
                return hsc;
            CheckedOut = true;
            var objects = Project.Load();
            ReinitialiseDocumentMapping();
            if (ProjectReloaded != null)
                ProjectReloaded(this, new ProjectReloadedEventArgs() { Objects = objects, ProjectDocument = this });
            return System.Net.HttpStatusCode.OK;
        }
        /// <summary>
        /// Returns NotAcceptable unless checked out. The first branch saves and unlocks. The second
        /// branch releases the lock with Free, then on OK purges and refreshes the local copy,
        /// reloads the project from it and notifies handlers.
        /// </summary>
        public System.Net.HttpStatusCode EndUpdate(bool updateProject  = true)
        {
            if (!CheckedOut)
                return System.Net.HttpStatusCode.NotAcceptable;
            else
            {
                // Short-circuit: Project.Save is not called when updateProject is false. A failed
                // save takes the same branch as no update.
                bool saveProject = updateProject && Project.Save();
                //Save
                if (saveProject)
                {
                    Document.SaveLocally();
                    var hsc = Document.Unlock();
                    // CheckedOut is cleared only when the unlock succeeds. Any other status is
                    // reported as an error and returned, so the project stays checked out.
                    if (hsc == System.Net.HttpStatusCode.OK)
                        CheckedOut = false;
                    else
                        Ump.Provider.WriteError(String.Format(LocalizedStrings.FailedToUpdateProject0because1, Name, Utils.ErrorUtils.ToErrorDescription(hsc, LocalizedStrings.Project) ), true);
                    return hsc;
                }
                else
                {
                    var hsc = Document.Free();
                    if (hsc == System.Net.HttpStatusCode.OK)
                    {
                        CheckedOut = false;
                        Document.Purge();
                        Document.UpdateLocalCopy();
                        var objects = Project.Load();
                        if (ProjectReloaded != null)
                            ProjectReloaded(this, new ProjectReloadedEventArgs() { Objects = objects, ProjectDocument = this });
                    }
                    return hsc;
                }
            }
        }
        public System.Net.HttpStatusCode Reload(bool allowLogin = true)
        {
            // Shows reference-cache errors by default.
            return Reload(allowLogin, true);
        }
        public System.Net.HttpStatusCode Reload(bool allowLogin, bool showReferenceCacheErrors)
        {
            using (new ScopesLogger())
            {
                // The time is recorded before any check, so LastTimeReloaded advances even when
                // the reload then fails.
                LastTimeReloaded = DateTime.Now;
                // Without permission to log in, a disconnected DMS document returns Unauthorized
                // before Document is touched, since the getter could open a connection.
                if (!allowLogin && !IsConnected)
                    return System.Net.HttpStatusCode.Unauthorized;
                if (IsDeleted)
                    return System.Net.HttpStatusCode.NotFound;
                // Captured before the getter runs. If the getter creates the document now, it has
                // already built the mapping, so the rebuild below is skipped rather than done
                // twice.
                bool docChanged = _document == null;
                if (Document == null)
                {
                    Ump.Provider.WriteError(String.Format(LocalizedStrings.ProjectDocument_Reload_Failed_to_reload_project___0__, Name), true);
                    return System.Net.HttpStatusCode.NotFound;
                }
                // A failed refresh of the local copy is reported and its status returned, and the
                // project is not reloaded.
                var hsc = Document.UpdateLocalCopy();
                if (hsc != System.Net.HttpStatusCode.OK)
                {
                    Ump.Provider.WriteError(
                        String.Format(LocalizedStrings.ProjectDocument_Reload_Failed_to_reload_project___0__, Name) +
                        "\n" + Utils.ErrorUtils.ToErrorDescription(hsc, LocalizedStrings.ProjectDocument_Reload_Project), true);
                    return hsc;
                }
                var objects = Project.Load();
                if (!docChanged)
                    ReinitialiseDocumentMapping(showReferenceCacheErrors);
                if (ProjectReloaded != null)
                    ProjectReloaded(this, new ProjectReloadedEventArgs() { Objects = objects, ProjectDocument = this });
                return hsc;
            }
        }
        public System.Net.HttpStatusCode Save()
        {
            // Only a checked-out project may be saved. It writes the storage document locally and
            // returns the upload status, and the checkout is kept.
            using (new ScopesLogger())
            {
                if (!CheckedOut)
                    return System.Net.HttpStatusCode.NotAcceptable;
                Document.SaveLocally();
                return Document.UpdateServerCopy();
            }
        }
        public void Close()
        {
            using (new ScopesLogger())
            {
                // The mapping is cleared even while disconnected. Closing the storage document is
                // skipped in that case.
                ClearDocumentMapping();
                if (!IsConnected)
                    return;
                if (Document != null)
                    Document.Close();
            }
        }
        /// <summary>
        /// Maps lower-cased source file paths to their copy or link path. Null means no mapping is
        /// built or it was cleared. Lower-casing makes lookups ignore case, e.g. C:\Work\Plan.txt
        /// and c:\work\plan.txt share one entry.
        /// </summary>
        private Dictionary<string, string> _origLocationToMapped = null;
        public string GetMappedPath(PwdiProject.ProjectItem pi, bool updateDocument, out bool documentUpdated)
        {
            // Shows errors to the user.
            return GetMappedPath(pi, updateDocument, out documentUpdated, true);
        }
        /// <summary>
        /// Returns the path in the item's mapped folder that stands for its source file. It returns
        /// an empty string when the item is null, when its DMS connection is missing or cannot log
        /// in, when the DMS path is empty or versioned, or when the source file is missing.
        /// documentUpdated is set for DMS items only when updateDocument is set and the provider
        /// refreshed the copy, and it is always true for other items.
        /// </summary>
        public string GetMappedPath(PwdiProject.ProjectItem pi, bool updateDocument, out bool documentUpdated, bool errorsVisibleForUser = true)
        {
            using (new ScopesLogger())
            {
                documentUpdated = false;
                if (pi == null)
                    return "";
                // Created on demand, so lookups still work after ClearDocumentMapping has set the
                // table to null.
                if (_origLocationToMapped == null)
                    _origLocationToMapped = new Dictionary<string, string>();
                string docPath;
                if (pi.Document.Repository.RepositoryType == RepositoryType.DMS)
                {
                    string docID = pi.Document.RepositoryId;
                    var dmsc = PwdiProjectPresentationDms.Dms.Provider.GetConnectionByDocument(docID);
                    if (dmsc == null)
                        return "";
                    if (!dmsc.IsLoggedIn)
                    {
                        if (!dmsc.Login())
                            return "";
                    }
                    docPath = PwdiProjectPresentationDms.Dms.Provider.PathFromOdmaId(docID);
                    if (string.IsNullOrEmpty(docPath))
                        return "";
                    if (docPath.LooksLikeDmsVersionPath())
                        return "";
                    if (updateDocument)
                    {
                        string path;
                        // NoOverwrite is passed to the provider's refresh, and its result alone
                        // sets documentUpdated.
                        documentUpdated =
                            PwdiProjectPresentationDms.Dms.Provider.Document.UpdateLocalCopy(docID, DmsApi.UpdateDocumentFlags.NoOverwrite, out path);
                    }
                }
                else
                {
                    docPath = pi.GetLocalPath(true);
                    documentUpdated = true;
                }
                if (!File.Exists(docPath))
                    return "";
                // A recorded source is reused. In copy mode the copy is refreshed from the source
                // on every call, and documentUpdated is forced true when the copy had disappeared.
                // In link mode the stored link is returned as is.
                if (_origLocationToMapped.ContainsKey(docPath.ToLower()))
                {
                    string linkPath = _origLocationToMapped[docPath.ToLower()];
                    if (Project.UseCopyInsteadSymbolicLink)
                    {
                        if (!File.Exists(linkPath))
                            documentUpdated = true;
                        try
                        {
                            // A read-only destination is made writable for the overwrite, then its
                            // original attributes are restored.
                            FileAttributes? linkDestAttrs = null;
                            if (File.Exists(linkPath))
                            {
                                linkDestAttrs = File.GetAttributes(linkPath);
                                File.SetAttributes(linkPath, linkDestAttrs.Value & ~FileAttributes.ReadOnly);
                            }
                            string dir = Path.GetDirectoryName(linkPath);
                            if (!Directory.Exists(dir))
                                Directory.CreateDirectory(dir);
                            File.Copy(docPath, linkPath, true);
                            if(linkDestAttrs != null)
                                File.SetAttributes(linkPath, linkDestAttrs.Value);
                        }
                        catch
                        {
                            // A failed refresh is reported, but the existing mapped path is still
                            // returned.
                            Ump.Provider.WriteError(String.Format(LocalizedStrings.ProjectDocument_GetMappedPath_Failed_to_update_document___0___in_mapped_location, docPath, linkPath), errorsVisibleForUser);
                        }                        
                    }
                    return linkPath;
                }
                // With no entry yet, CreateItemCopy creates and records the target. On failure it
                // returns null, not an empty string.
                return CreateItemCopy(pi, docPath, errorsVisibleForUser);
            }
        }
        /// <summary>
        /// Places the source at the item folder's MappedLocalFolder plus the source file name, as a
        /// copy or a symbolic link depending on UseCopyInsteadSymbolicLink. It records source to
        /// target and returns the target, and any failure is reported and yields null. Example:
        /// C:\Src\plan.txt in a folder mapped to D:\Map gives D:\Map\plan.txt.
        /// </summary>
        private string CreateItemCopy(ProjectItem pitm, string localPath, bool errorsVisibleForUser = true)
        {
            // pitm is checked for null only in this branch. Past it, pitm and its ParentFolder
            // must be non-null.
            if (localPath == null)
            {
                if (pitm != null && pitm.Name != null)
                {
                    Ump.Provider.WriteError(String.Format(LocalizedStrings.ProjectDocument_CreateItemCopy_Cannot_create_copy_for_item___0__, pitm.Name), errorsVisibleForUser);
                }
                return null;
            }
            // symlink creation
            string name = Path.GetFileName(localPath);
            string linkPath = pitm.ParentFolder.MappedLocalFolder;
            
            if (string.IsNullOrEmpty(linkPath))
            {
                Ump.Provider.WriteError(String.Format(LocalizedStrings.ProjectDocument_CreateItemCopy__cannot_resolve_mapping_folder, localPath), errorsVisibleForUser);
                return null;
            }
            linkPath = Path.Combine(linkPath, name);

            // In link mode, an existing file at the target whose link target differs from its own
            // path is deleted so it can be recreated toward localPath. When GetTarget gives null
            // or the target's own path, the existing path is returned without being recorded in
            // the table.
            if (!Project.UseCopyInsteadSymbolicLink)
            {
                if (File.Exists(linkPath))
                {
                    string linkTarget = Utils.SymbolicLink.GetTarget(linkPath);
                    if (linkTarget != null
                        && linkTarget.ToLower() != linkPath.ToLower())
                    {
                        try
                        {
                            File.Delete(linkPath);
                        }
                        catch
                        {
                            Ump.Provider.WriteError(String.Format(LocalizedStrings.ProjectDocument_CreateItemCopy__cannot_update_document_link, linkPath, localPath), errorsVisibleForUser);
                            return null;
                        }
                    }
                    else
                        return linkPath;
                }
            }

            // An empty directory means the target path cannot be resolved, so the item is reported
            // and skipped.
            string dir = Path.GetDirectoryName(linkPath);
            if (string.IsNullOrEmpty(dir))
            {
                Ump.Provider.WriteError(String.Format(LocalizedStrings.ProjectDocument_CreateItemCopy__cannot_resolve_mapping_folder_directory, localPath), errorsVisibleForUser);
                return null;
            }
            try
            {
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
            }
            catch
            {
                Ump.Provider.WriteError(String.Format(LocalizedStrings.ProjectDocument_CreateItemCopy__cannot_resolve_mapping_folder_directory, localPath), errorsVisibleForUser);
                return null;
            }
            // In copy mode, a symbolic link left at the target is removed before copying. A link
            // pointing elsewhere is refused unless its target looks like a DMS path, in which case
            // it is deleted and replaced by the copy.
            if (Project.UseCopyInsteadSymbolicLink)
            {
                //remove link
                string linkTarget = Utils.SymbolicLink.GetTarget(linkPath);
                if (linkTarget != null)
                {
                    if (linkTarget.ToLower() != linkPath.ToLower() && !linkTarget.LooksLikeDmsPath())
                    {
                        Ump.Provider.WriteError(String.Format(LocalizedStrings.ProjectDocument_CreateItemCopy__is_already_linked_to_other_document, linkPath, linkTarget), errorsVisibleForUser);
                        return null;
                    }
                    try
                    {
                        File.Delete(linkPath);
                    }
                    catch
                    {
                        Ump.Provider.WriteError(String.Format(LocalizedStrings.ProjectDocument_CreateItemCopy__cannot_delete_symbolic_link_to_document, linkPath, linkTarget), errorsVisibleForUser);
                        return null;
                    }
                }
                try
                {
                    FileAttributes? linkAttrs = null;
                    if (File.Exists(linkPath))
                    {
                        linkAttrs = File.GetAttributes(linkPath);
                        File.SetAttributes(linkPath, linkAttrs.Value & ~FileAttributes.ReadOnly);
                    }
                    File.Copy(localPath, linkPath, true);
                    if (linkAttrs != null)
                        File.SetAttributes(linkPath, linkAttrs.Value);
                }
                catch
                {
                    Ump.Provider.WriteError(String.Format(LocalizedStrings.ProjectDocument_CreateItemCopy__cannot_update_document, linkPath, pitm.Name), errorsVisibleForUser);
                    return null;
                }
            }
            else
            {
                // In link mode the target becomes a file link to localPath, and a failed creation
                // is reported and returns null.
                if (!Utils.SymbolicLink.CreateFileLink(linkPath, localPath))
                {
                    Ump.Provider.WriteError(String.Format(LocalizedStrings.ProjectDocument_CreateItemCopy__cannot_link_document, localPath, linkPath), errorsVisibleForUser);
                    return null;
                }
            }
            // Add throws on a duplicate key. Both callers check the table for this lower-cased
            // source path just before calling, so duplicates are not expected here.
            _origLocationToMapped.Add(localPath.ToLower(), linkPath);

            return linkPath;
        }
        /// <summary>
        /// Rebuilds the table from scratch in two passes over the flat item list: DMS-mapped items
        /// first, then share-mapped items. Only items whose parent folder uses a non-empty mapped
        /// folder are included. A source already in the table only raises a warning, so the first
        /// item wins. A mapped folder that cannot be created goes into dirAlreadyProcessed, and
        /// later items of that folder are then skipped silently in both passes. It returns true
        /// whenever it completes.
        /// </summary>
        private bool InitialiseDocumentMapping(bool showReferenceCacheErrors = true)
        {
            using (new ScopesLogger())
            {
                _origLocationToMapped = new Dictionary<string, string>();

                Dictionary<string, string> dirAlreadyProcessed = new Dictionary<string, string>();
                foreach (var itm in Project.ItemsFlat.Where(itm => itm.ParentFolder != null && !string.IsNullOrEmpty(itm.ParentFolder.MappedLocalFolder) && itm.ParentFolder.UsesMappedLocalFolder && itm.IsPwMapped))
                {
                    if (!dirAlreadyProcessed.ContainsKey(itm.ParentFolder.MappedLocalFolder))
                    {
                        string docID = itm.Document.RepositoryId;

                        // DMS items from a different datasource than this document's own id are
                        // left unmapped.
                        if (Odmaid.GetDatasource() != docID.GetDatasource())
                            continue;

                        var docPath = PwdiProjectPresentationDms.Dms.Provider.PathFromOdmaId(docID);

                        if (string.IsNullOrEmpty(docPath))
                            continue;

                        if (!File.Exists(docPath))
                            continue;

                        // Versioned DMS paths are never mapped, the same rule GetMappedPath
                        // applies.
                        if(docPath.LooksLikeDmsVersionPath())
                            continue;

                        if (_origLocationToMapped.ContainsKey(docPath.ToLower()))
                        {
                            Ump.Provider.WriteWarning(String.Format(LocalizedStrings.ProjectDocument_InitialiseDocumentMapping___0___is_already_linked_to___1__, docPath, _origLocationToMapped[docPath.ToLower()]), showReferenceCacheErrors);
                            continue;
                        }
                        string linkPath = itm.ParentFolder.MappedLocalFolder;
                        try
                        {
                            if (!Directory.Exists(linkPath))
                                Directory.CreateDirectory(linkPath);
                        }
                        catch
                        {
                            Ump.Provider.WriteError(String.Format(LocalizedStrings.ProjectDocument_CreateItemCopy__cannot_create_dest_folder, linkPath), showReferenceCacheErrors);
                            dirAlreadyProcessed.Add(linkPath, linkPath);
                            continue;
                        }
                        // Errors from CreateItemCopy here are always visible, whatever
                        // showReferenceCacheErrors says.
                        CreateItemCopy(itm, docPath);
                    }
                }

                foreach (var itm in Project.ItemsFlat.Where(itm => itm.ParentFolder != null && !string.IsNullOrEmpty(itm.ParentFolder.MappedLocalFolder) && itm.ParentFolder.UsesMappedLocalFolder && itm.IsProjectShareMapped))
                {
                    if (!dirAlreadyProcessed.ContainsKey(itm.ParentFolder.MappedLocalFolder))
                    {
                        var docPath = itm.GetLocalPath(false);
                        if (!File.Exists(docPath))
                            continue;
                        if (_origLocationToMapped.ContainsKey(docPath.ToLower()))
                        {
                            Ump.Provider.WriteWarning(String.Format(LocalizedStrings.ProjectDocument_InitialiseDocumentMapping___0___is_already_linked_to___1__, docPath, _origLocationToMapped[docPath.ToLower()]), showReferenceCacheErrors);
                            continue;
                        }
                        string linkPath = itm.ParentFolder.MappedLocalFolder;
                        try
                        {
                            if (!Directory.Exists(linkPath))
                                Directory.CreateDirectory(linkPath);
                        }
                        catch
                        {
                            Ump.Provider.WriteError(String.Format(LocalizedStrings.ProjectDocument_CreateItemCopy__cannot_create_dest_folder, linkPath), showReferenceCacheErrors);
                            dirAlreadyProcessed.Add(linkPath, linkPath);
                            continue;
                        }


                        CreateItemCopy(itm, docPath);
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Returns false when no table exists. In link mode every recorded link is deleted, and
        /// failures are ignored. In copy mode the copies stay on disk. The table is then dropped.
        /// </summary>
        private bool ClearDocumentMapping()
        {
            using (new ScopesLogger())
            {
                if (_origLocationToMapped == null)
                    return false;
                if (!Project.UseCopyInsteadSymbolicLink)
                {
                    foreach (var newFile in _origLocationToMapped.Values)
                        try
                        {
                            File.Delete(newFile);
                        }
                        catch
                        { }
                }
                _origLocationToMapped = null;
                return true;
            }
        }
        public bool ReinitialiseDocumentMapping()
        {
            return ReinitialiseDocumentMapping(true);
        }
        /// <summary>
        /// Rebuilds only an existing table. If none was built, ClearDocumentMapping returns false
        /// and nothing is created, so a rebuild before the Document getter has run does nothing.
        /// </summary>
        public bool ReinitialiseDocumentMapping(bool showReferenceCacheErrors)
        {
            using (new ScopesLogger())
            {
                if (!ClearDocumentMapping())
                    return false;
                return InitialiseDocumentMapping(showReferenceCacheErrors);
            }
        }
    }
}
