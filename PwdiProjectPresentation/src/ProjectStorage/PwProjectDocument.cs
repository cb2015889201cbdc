using System.Net;
using DmsApi;
using DmsApi.Storage;
using PwdiProjectPresentationDms;

namespace PwdiProjectPresentation.ProjectStorage
{
    /// <summary>
    /// A project file held as a document of the document management system; locking is its
    /// check-out and unlocking its check-in.
    /// </summary>
    public class PwProjectDocument : IProjectDocument
    {
        private readonly DmsDocument _document;

        public PwProjectDocument(DmsDocument doc)
        {
            _document = doc;
        }

        public string ID { get { return _document.OdmaId; } }

        public string Moniker { get { return _document.Moniker; } }

        public string ApplicationFilePath { get { return _document.ApplicationFilePath; } }

        public string FolderOdmaId { get { return _document.Folder.OdmaId; } }

        public bool Exists { get { return _document.Exists; } }

        /// <summary>
        /// Checked out by the logged-in user.
        /// </summary>
        public bool Locked
        {
            get
            {
                var connection = Dms.Provider.GetConnectionByDocument(ID);
                return connection != null && connection.IsLoggedIn && _document.LockedBy == connection.User;
            }
        }

        /// <summary>
        /// The user who has the document checked out; empty when nobody has.
        /// </summary>
        public string LockDetails { get { return _document.LockedBy ?? ""; } }

        public DmsDocument AsDmsDocument()
        {
            return _document;
        }

        /// <summary>
        /// Gets the checked-in content; a copy checked out by this user is the current one as it is.
        /// </summary>
        public HttpStatusCode UpdateLocalCopy()
        {
            return Status(_document.UpdateLocalCopy(UpdateDocumentFlags.None) || Locked && System.IO.File.Exists(ApplicationFilePath), HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Checks the document out, which also gets its latest content.
        /// </summary>
        public HttpStatusCode Lock()
        {
            return Status(Dms.Provider.Document.Lock(ID), HttpStatusCode.Forbidden);
        }

        public HttpStatusCode SaveLocally()
        {
            return Status(Dms.Provider.Document.SaveLocally(ID), HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Checks the local copy in and frees the check-out.
        /// </summary>
        public HttpStatusCode Unlock()
        {
            return Status(Dms.Provider.Document.UnLock(ID, true), HttpStatusCode.Forbidden);
        }

        /// <summary>
        /// Frees the check-out without checking in.
        /// </summary>
        public HttpStatusCode Free()
        {
            return Status(Dms.Provider.Document.UnLock(ID, false), HttpStatusCode.Forbidden);
        }

        public HttpStatusCode Close()
        {
            return HttpStatusCode.OK;
        }

        /// <summary>
        /// Deletes the local copy.
        /// </summary>
        public HttpStatusCode Purge()
        {
            return Status(Dms.Provider.Document.Purge(ID), HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Makes the local copy the checked-in content and keeps the check-out.
        /// </summary>
        public HttpStatusCode UpdateServerCopy()
        {
            return Status(Dms.Provider.Document.UpdateServerCopy(ID), HttpStatusCode.Forbidden);
        }

        /// <summary>
        /// OK when done; otherwise NotFound for a document that is gone, Unauthorized without a
        /// login, else the given failure.
        /// </summary>
        private HttpStatusCode Status(bool done, HttpStatusCode failure)
        {
            if (done)
                return HttpStatusCode.OK;
            var connection = Dms.Provider.GetConnectionByDocument(ID);
            if (connection == null || !_document.Exists)
                return HttpStatusCode.NotFound;
            return connection.IsLoggedIn ? failure : HttpStatusCode.Unauthorized;
        }
    }
}
