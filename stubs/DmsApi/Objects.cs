// Replacement of the document management system's client API, written from this program's calls.
// This file: the folder and document objects; each reads the datasource on disk when asked.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DmsApi
{
    public class Folder
    {
        private readonly DmsProvider _provider;

        public Folder(string folderOdmaid, DmsProvider provider)
        {
            OdmaId = folderOdmaid;
            _provider = provider;
        }

        public string OdmaId { get; private set; }

        // Empty when the id does not resolve.
        public string Name
        {
            get { return _provider.Folder.GetName(OdmaId) ?? ""; }
        }

        public string Moniker
        {
            get { return _provider.Folder.GetMoniker(OdmaId) ?? ""; }
        }

        // The local working directory of the folder, made when missing; null when the id does not resolve.
        public string WorkdirPath
        {
            get
            {
                Datasource ds;
                var folder = Datasource.Find(OdmaId, 'F', out ds);
                return folder == null ? null : Directory.CreateDirectory(ds.WorkDir(folder)).FullName;
            }
        }

        public IEnumerable<Folder> Folders
        {
            get
            {
                Datasource ds;
                var folder = Datasource.Find(OdmaId, 'F', out ds);
                return folder == null ? new List<Folder>() : ds.SubFolders(folder).Select(f => new Folder(ds.Id(f), _provider)).ToList();
            }
        }

        // The current documents; older versions are left out.
        public IEnumerable<Storage.DmsDocument> Documents
        {
            get
            {
                Datasource ds;
                var folder = Datasource.Find(OdmaId, 'F', out ds);
                return folder == null ? new List<Storage.DmsDocument>() : ds.Documents(folder).Select(d => new Storage.DmsDocument(_provider, ds.Id(d))).ToList();
            }
        }

        public static bool IsNullOrNotDms(Folder folder)
        {
            return folder == null || folder.Name == "";
        }
    }
}

namespace DmsApi.Storage
{
    public class DmsDocument
    {
        private readonly DmsProvider _provider;

        internal DmsDocument(DmsProvider provider, string odmaid)
        {
            _provider = provider;
            OdmaId = odmaid;
        }

        // Null when the id names no document.
        public static DmsDocument FromOdmaid(DmsProvider provider, string odmaid)
        {
            return provider.PathFromOdmaId(odmaid) == null ? null : new DmsDocument(provider, odmaid);
        }

        public string OdmaId { get; private set; }

        public string FileName
        {
            get { return Path.GetFileName(ApplicationFilePath); }
        }

        public string Moniker
        {
            get { return _provider.DocumentInfo.GetMoniker(OdmaId); }
        }

        // The local working copy.
        public string ApplicationFilePath
        {
            get { return _provider.PathFromOdmaId(OdmaId); }
        }

        public Folder Folder
        {
            get
            {
                Datasource ds;
                var doc = Datasource.Find(OdmaId, 'D', out ds);
                return doc == null ? null : new Folder(ds.Id(ds.Folder((int)doc.Attribute("Folder"))), _provider);
            }
        }

        public bool Exists
        {
            get { return ApplicationFilePath != null; }
        }

        // The user who has the document checked out; null when nobody has.
        public string LockedBy
        {
            get
            {
                Datasource ds;
                var doc = Datasource.Find(OdmaId, 'D', out ds);
                return doc == null ? null : (string)doc.Attribute("LockedBy");
            }
        }

        public bool UpdateLocalCopy(UpdateDocumentFlags flags)
        {
            string path;
            return _provider.Document.UpdateLocalCopy(OdmaId, flags, out path);
        }
    }
}
