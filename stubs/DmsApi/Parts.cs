// Replacement of the document management system's client API, written from this program's calls.
// This file: the provider's Document, DocumentInfo, Folder, Environment and Workflow parts. Calls that change
// the datasource or move content need a logged-in connection; a document is locked (checked out) by one user.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DmsApi
{
    public class DocumentApi
    {
        private readonly DmsProvider _provider;

        internal DocumentApi(DmsProvider provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// Logs in when needed and gets the local copy; readOnly tells whether it is not checked out by this user.
        /// </summary>
        public bool Open(string odmaid, OpenDocumentMode mode, ref string localPath, ref bool readOnly)
        {
            var connection = _provider.ConnectionOf(odmaid);
            if (connection == null || !connection.Login())
            {
                return false;
            }
            Datasource ds;
            var doc = Datasource.Find(odmaid, 'D', out ds);
            if (doc == null)
            {
                return false;
            }
            Fetch(ds, doc, connection.User, mode == OpenDocumentMode.UpdateVersion ? UpdateDocumentFlags.Force : UpdateDocumentFlags.NoOverwrite);
            readOnly = (string)doc.Attribute("LockedBy") != connection.User;
            localPath = ds.LocalPath(doc);
            return File.Exists(localPath);
        }

        /// <summary>
        /// Copies the checked-in content over the local copy as the flags say, never over a copy this user has checked out.
        /// None: true when the local copy is then the checked-in one; NoOverwrite and Force: true when it was copied.
        /// </summary>
        public bool UpdateLocalCopy(string odmaid, UpdateDocumentFlags flags, out string localPath)
        {
            Datasource ds;
            string user;
            var doc = _provider.Session(odmaid, 'D', out ds, out user);
            localPath = doc == null ? null : ds.LocalPath(doc);
            return doc != null && Fetch(ds, doc, user, flags);
        }

        private static bool Fetch(Datasource ds, XElement doc, string user, UpdateDocumentFlags flags)
        {
            var server = ds.ServerPath(doc);
            var local = ds.LocalPath(doc);
            if (!File.Exists(server) || (string)doc.Attribute("LockedBy") == user)
            {
                return false;
            }
            if (File.Exists(local))
            {
                var localTime = File.GetLastWriteTimeUtc(local);
                var serverTime = File.GetLastWriteTimeUtc(server);
                if (flags == UpdateDocumentFlags.NoOverwrite && localTime >= serverTime)
                {
                    return false;
                }
                if (flags == UpdateDocumentFlags.None && localTime == serverTime && new FileInfo(local).Length == new FileInfo(server).Length)
                {
                    return true;
                }
            }
            Copy(server, local);
            return true;
        }

        // Checked out by a user other than this one.
        private static bool LockedByOther(XElement doc, string user)
        {
            var owner = (string)doc.Attribute("LockedBy");
            return owner != null && owner != user;
        }

        // Copies with the source's time, so that the two can be compared later.
        private static void Copy(string source, string target)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(source, target, true);
            File.SetLastWriteTimeUtc(target, File.GetLastWriteTimeUtc(source));
        }

        /// <summary>
        /// Creates a document in the folder, checked out to the current user; fileName becomes its local path.
        /// Returns the new id, or null (no login, unknown folder, file name taken).
        /// </summary>
        public string Create(Folder folder, string name, ref string fileName, string description)
        {
            Datasource ds = null;
            string user = null;
            var f = folder == null ? null : _provider.Session(folder.OdmaId, 'F', out ds, out user);
            var file = Path.GetFileName(fileName ?? "");
            if (f == null || file == "" || ds.Documents(f).Any(d => string.Equals((string)d.Attribute("FileName"), file, System.StringComparison.OrdinalIgnoreCase)))
            {
                return null;
            }
            var workflow = ds.Xml.Elements("Workflow").FirstOrDefault(w => (string)w.Attribute("Name") == ds.Inherited(f, "Workflow"));
            var state = workflow == null ? null : workflow.Elements("State").FirstOrDefault();
            var doc = new XElement("Document",
                new XAttribute("Id", ds.NewId()), new XAttribute("Folder", (int)f.Attribute("Id")), new XAttribute("Name", name ?? file),
                new XAttribute("FileName", file), new XAttribute("Description", description ?? ""), new XAttribute("LockedBy", user),
                state == null ? null : new XAttribute("State", (int)state.Attribute("Id")));
            ds.Xml.Add(doc);
            ds.Save();
            fileName = ds.LocalPath(doc);
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            return ds.Id(doc);
        }

        /// <summary>
        /// Checks the document out to the current user and gets its latest content; false when another user has it.
        /// </summary>
        public bool Lock(string odmaid)
        {
            Datasource ds;
            string user;
            var doc = _provider.Session(odmaid, 'D', out ds, out user);
            if (doc == null || doc.Attribute("VersionOf") != null || LockedByOther(doc, user))
            {
                return false;
            }
            if (doc.Attribute("LockedBy") == null)
            {
                Fetch(ds, doc, user, UpdateDocumentFlags.Force);
                doc.SetAttributeValue("LockedBy", user);
                ds.Save();
            }
            return true;
        }

        /// <summary>
        /// Frees the current user's check-out; with checkIn the local copy (when there is one) becomes the checked-in content.
        /// </summary>
        public bool UnLock(string odmaid, bool checkIn = true)
        {
            Datasource ds;
            string user;
            var doc = _provider.Session(odmaid, 'D', out ds, out user);
            if (doc == null || (string)doc.Attribute("LockedBy") != user)
            {
                return false;
            }
            if (checkIn && File.Exists(ds.LocalPath(doc)))
            {
                Copy(ds.LocalPath(doc), ds.ServerPath(doc));
            }
            doc.SetAttributeValue("LockedBy", null);
            ds.Save();
            return true;
        }

        /// <summary>
        /// Deletes the local copy.
        /// </summary>
        public bool Purge(string odmaid)
        {
            var path = _provider.PathFromOdmaId(odmaid);
            if (path == null)
            {
                return false;
            }
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            return true;
        }

        /// <summary>
        /// Keeps the checked-in content as an older version and gives the document a new version label
        /// (versionLabel, or the count of its versions); returns the label, or null.
        /// </summary>
        public string CreateVersion(string odmaid, string versionLabel)
        {
            Datasource ds;
            string user;
            var doc = _provider.Session(odmaid, 'D', out ds, out user);
            if (doc == null || doc.Attribute("VersionOf") != null || LockedByOther(doc, user))
            {
                return null;
            }
            var version = new XElement(doc);
            version.SetAttributeValue("Id", ds.NewId());
            version.SetAttributeValue("VersionOf", (int)doc.Attribute("Id"));
            version.SetAttributeValue("LockedBy", null);
            ds.Xml.Add(version);
            if (File.Exists(ds.ServerPath(doc)))
            {
                Copy(ds.ServerPath(doc), ds.ServerPath(version));
            }
            var label = versionLabel ?? ds.Docs.Count(d => (int?)d.Attribute("VersionOf") == (int)doc.Attribute("Id")).ToString();
            doc.SetAttributeValue("Version", label);
            ds.Save();
            return label;
        }

        /// <summary>
        /// True when the local copy is there (the file on disk is the local save).
        /// </summary>
        public bool SaveLocally(string odmaid)
        {
            var path = _provider.PathFromOdmaId(odmaid);
            return path != null && File.Exists(path);
        }

        /// <summary>
        /// Makes the local copy the checked-in content and keeps the check-out.
        /// </summary>
        public bool UpdateServerCopy(string odmaid)
        {
            Datasource ds;
            string user;
            var doc = _provider.Session(odmaid, 'D', out ds, out user);
            if (doc == null || (string)doc.Attribute("LockedBy") != user || !File.Exists(ds.LocalPath(doc)))
            {
                return false;
            }
            Copy(ds.LocalPath(doc), ds.ServerPath(doc));
            return true;
        }

        /// <summary>
        /// Deletes the document with its versions, contents and local copies; false when another user has it checked out.
        /// </summary>
        public bool Delete(string odmaid)
        {
            Datasource ds;
            string user;
            var doc = _provider.Session(odmaid, 'D', out ds, out user);
            if (doc == null || LockedByOther(doc, user))
            {
                return false;
            }
            foreach (var d in ds.Docs.Where(d => d == doc || (int?)d.Attribute("VersionOf") == (int)doc.Attribute("Id")).ToList())
            {
                foreach (var path in new[] { ds.ServerPath(d), ds.LocalPath(d) }.Where(File.Exists))
                {
                    File.Delete(path);
                }
                d.Remove();
            }
            ds.Save();
            return true;
        }
    }

    public class DocumentInfoApi
    {
        private readonly DmsProvider _provider;

        internal DocumentInfoApi(DmsProvider provider)
        {
            _provider = provider;
        }

        // Version label of the current document of the id's version chain ("" before the first version).
        public string GetLatestVersion(string odmaid)
        {
            Datasource ds;
            var doc = Datasource.Find(odmaid, 'D', out ds);
            var latest = doc == null ? null : doc.Attribute("VersionOf") == null ? doc : ds.Doc((int)doc.Attribute("VersionOf"));
            return latest == null ? null : (string)latest.Attribute("Version") ?? "";
        }

        public string GetVersion(string odmaid)
        {
            Datasource ds;
            var doc = Datasource.Find(odmaid, 'D', out ds);
            return doc == null ? null : (string)doc.Attribute("Version") ?? "";
        }

        // The local path of the document.
        public string GetFileName(string odmaid)
        {
            return _provider.PathFromOdmaId(odmaid);
        }

        public string GetMoniker(string odmaid)
        {
            Datasource ds;
            var doc = Datasource.Find(odmaid, 'D', out ds);
            return doc == null ? null : ds.FolderMoniker(ds.Folder((int)doc.Attribute("Folder"))) + "\\" + (string)doc.Attribute("FileName");
        }
    }

    public class FolderApi
    {
        private readonly DmsProvider _provider;

        internal FolderApi(DmsProvider provider)
        {
            _provider = provider;
        }

        // Ids of the folder's documents with this file name, older versions included.
        public IList<string> FindDocument(string folderOdmaid, string fileName)
        {
            Datasource ds;
            var folder = Datasource.Find(folderOdmaid, 'F', out ds);
            return folder == null ? new List<string>() : ds.Docs.Where(d => (int)d.Attribute("Folder") == (int)folder.Attribute("Id")
                && string.Equals((string)d.Attribute("FileName"), fileName, System.StringComparison.OrdinalIgnoreCase)).Select(ds.Id).ToList();
        }

        public bool IsProject(string folderOdmaid)
        {
            Datasource ds;
            var folder = Datasource.Find(folderOdmaid, 'F', out ds);
            return folder != null && (bool?)folder.Attribute("IsProject") == true;
        }

        public IEnumerable<ProjectFolderProperty> GetProperties(string folderOdmaid)
        {
            Datasource ds;
            var folder = Datasource.Find(folderOdmaid, 'F', out ds);
            return folder == null ? new List<ProjectFolderProperty>() : folder.Elements("Property").Select(p => new ProjectFolderProperty(folderOdmaid,
                (string)p.Attribute("Name"), (string)p.Attribute("DisplayName") ?? (string)p.Attribute("Name"), (string)p.Attribute("Value"))).ToList();
        }

        // The cloud project linked to the folder; Guid.Empty for none.
        public System.Guid GetConnectedProject(string folderOdmaid)
        {
            Datasource ds;
            var folder = Datasource.Find(folderOdmaid, 'F', out ds);
            return folder == null || folder.Attribute("Project") == null ? System.Guid.Empty : (System.Guid)folder.Attribute("Project");
        }

        public void SetConnectedProject(string folderOdmaid, System.Guid project)
        {
            Datasource ds;
            string user;
            var folder = _provider.Session(folderOdmaid, 'F', out ds, out user);
            if (folder != null)
            {
                folder.SetAttributeValue("Project", project == System.Guid.Empty ? (object)null : project);
                ds.Save();
            }
        }

        /// <summary>
        /// Copies the folder with its sub-folders and current documents into the target folder of the same datasource.
        /// Returns the id of the copy, or "" (no login, unknown folder, target inside the source, name taken in the target).
        /// </summary>
        public string CopyFolder(string sourceFolderOdmaid, string targetParentOdmaid)
        {
            Datasource ds;
            string user;
            string sourceDs;
            char kind;
            int number;
            var target = _provider.Session(targetParentOdmaid, 'F', out ds, out user);
            var source = target != null && Datasource.Parse(sourceFolderOdmaid, out sourceDs, out kind, out number) && kind == 'F'
                && sourceDs == ds.Name ? ds.Folder(number) : null;
            if (source == null || ds.SubFolders(target).Any(f => (string)f.Attribute("Name") == (string)source.Attribute("Name"))
                || ds.Lineage(target).Contains(source))
            {
                return "";
            }
            var copy = Copy(ds, source, target);
            ds.Save();
            return ds.Id(copy);
        }

        private static XElement Copy(Datasource ds, XElement source, XElement parent)
        {
            var copy = new XElement("Folder", new XAttribute("Id", ds.NewId()), new XAttribute("Parent", (int)parent.Attribute("Id")),
                source.Attribute("Name"), source.Attribute("Environment"), source.Attribute("Workflow"));
            ds.Xml.Add(copy);
            foreach (var doc in ds.Documents(source).ToList())
            {
                var docCopy = new XElement(doc);
                docCopy.SetAttributeValue("Id", ds.NewId());
                docCopy.SetAttributeValue("Folder", (int)copy.Attribute("Id"));
                docCopy.SetAttributeValue("Version", null);
                docCopy.SetAttributeValue("LockedBy", null);
                ds.Xml.Add(docCopy);
                if (File.Exists(ds.ServerPath(doc)))
                {
                    File.Copy(ds.ServerPath(doc), ds.ServerPath(docCopy));
                }
            }
            foreach (var sub in ds.SubFolders(source).ToList())
            {
                Copy(ds, sub, copy);
            }
            return copy;
        }

        public string GetMoniker(string folderOdmaid)
        {
            Datasource ds;
            var folder = Datasource.Find(folderOdmaid, 'F', out ds);
            return folder == null ? null : ds.FolderMoniker(folder);
        }

        public string GetName(string folderOdmaid)
        {
            Datasource ds;
            var folder = Datasource.Find(folderOdmaid, 'F', out ds);
            return folder == null ? null : (string)folder.Attribute("Name");
        }
    }

    public class EnvironmentApi
    {
        internal EnvironmentApi()
        {
        }

        public IEnumerable<DmsInterfaces.EnvironmentAttribute> GetAttributeDefinitions(DmsInterfaces.Environment environment)
        {
            return environment.Attributes;
        }

        // The environment of the folder (or of its nearest parent that has one), taken from the given list; null for none.
        public DmsInterfaces.Environment GetFolderEnvironment(string folderOdmaid, IEnumerable<DmsInterfaces.Environment> environments)
        {
            Datasource ds;
            var folder = Datasource.Find(folderOdmaid, 'F', out ds);
            return folder == null ? null : environments.FirstOrDefault(e => e.Name == ds.Inherited(folder, "Environment"));
        }
    }

    public class WorkflowApi
    {
        private readonly DmsProvider _provider;

        internal WorkflowApi(DmsProvider provider)
        {
            _provider = provider;
        }

        // The workflow of the folder (or of its nearest parent that has one), taken from the given list; null for none.
        public DmsInterfaces.Workflow GetFolderWorkflow(string folderOdmaid, IEnumerable<DmsInterfaces.Workflow> workflows)
        {
            Datasource ds;
            var folder = Datasource.Find(folderOdmaid, 'F', out ds);
            return folder == null ? null : workflows.FirstOrDefault(w => w.Name == ds.Inherited(folder, "Workflow"));
        }

        // The states in their order; the first is the initial one.
        public IList<DmsInterfaces.WorkflowState> GetWorkflowStates(DmsInterfaces.Workflow workflow)
        {
            return workflow.States;
        }

        public DmsInterfaces.WorkflowState GetDocumentWorkflowState(string odmaid, IList<DmsInterfaces.WorkflowState> states)
        {
            Datasource ds;
            var doc = Datasource.Find(odmaid, 'D', out ds);
            return doc == null ? null : states.FirstOrDefault(s => s.Id == (int?)doc.Attribute("State"));
        }

        public void SetDocumentState(string odmaid, DmsInterfaces.WorkflowState state, string comment)
        {
            Datasource ds;
            string user;
            var doc = _provider.Session(odmaid, 'D', out ds, out user);
            if (doc != null)
            {
                doc.SetAttributeValue("State", state.Id);
                doc.SetAttributeValue("StateComment", string.IsNullOrEmpty(comment) ? null : comment);
                ds.Save();
            }
        }
    }
}
