/*
 * Holds a working copy of an item's name and document link. Setting Item copies them in. The two
 * browse commands replace Document with a link from the document system or from the project share,
 * and fill Name when it is empty. ApplyChangesToObject copies both values back, so nothing reaches
 * the item before it is called. ProjectDocument must be set before either command runs, since both
 * read it.
 */
using System.Linq;
using PwdiProject;
using PwdiProjectPresentation.Browsers;
using PwdiProjectPresentationDocument;
using Dms = PwdiProjectPresentationDms;

namespace PwdiProjectPresentation.Editors
{
    /// <summary>
    /// View model behind the item editor dialog. It edits the name and the linked document of
    /// Item; the edits reach Item only through ApplyChangesToObject.
    /// </summary>
    public class ItemEditorViewModel : PropertyObservable
    {
        private ProjectItem _item;
        private string _name;
        private RepositoryObjectRef _document;

        public ItemEditorViewModel()
        {
            // Both commands can always run; their handlers return without any change when the user
            // cancels.
            BrowsePwCmd = new RelayCommand(p => true, BrowsePwCmdExecute);
            BrowseConnectCmd = new RelayCommand(p => true, BrowseConnectCmdExecute);
        }

        public RelayCommand BrowsePwCmd { get; set; }

        public RelayCommand BrowseConnectCmd { get; set; }

        public ProjectDocument ProjectDocument { get; set; }

        public ProjectItem Item
        {
            get { return _item; }
            set
            {
                _item = value;
                // Item must not be null. Assigning through the properties raises change
                // notifications, so the view shows the copied values.
                Name = _item.Name;
                Document = _item.Document;
            }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Name)); }
        }

        public RepositoryObjectRef Document
        {
            get { return _document; }
            set
            {
                _document = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Document));
                // DocumentPath has no setter, so its change is announced together with Document.
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => DocumentPath));
            }
        }

        public string DocumentPath
        {
            // Example: with no linked document the path shows as "" rather than null.
            get { return _document == null ? "" : _document.RepositoryPath; }
        }

        /// <summary>
        /// Links the item to a document chosen in the document system; the dialog starts in the
        /// project document's folder.
        /// </summary>
        public void BrowsePwCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            {
                // An empty or null folder id opens the dialog without a start folder.
                var folderId = ProjectDocument.Document.FolderOdmaId;
                var dialog = new DmsApi.Dialogs.SelectDocumentDialog(Dms.Dms.Provider)
                {
                    MultipleSelection = false,
                    AllowLocal = false,
                    AllowDSSwitch = true,
                    Title = LocalizedStrings.ItemEditorViewModel_BrowsePwCmdExecute_Select_document_to_link,
                    Folder = string.IsNullOrEmpty(folderId) ? null : new DmsApi.Folder(folderId, Dms.Dms.Provider)
                };
                if (dialog.ShowDialog() != DmsApi.DmsDialogResult.OK)
                    return;

                // MultipleSelection is false, so only the first id is used; it becomes the
                // RepositoryId.
                var id = dialog.SelectedOdmaids.First();
                var fileName = System.IO.Path.GetFileName(Dms.Dms.Provider.DocumentInfo.GetFileName(id));
                // A name the user already typed is kept; only an empty name takes the file name.
                if (string.IsNullOrEmpty(Name))
                    Name = fileName;
                Document = new RepositoryObjectRef
                {
                    Repository = new Repository { RepositoryType = RepositoryType.DMS },
                    RepositoryId = id,
                    RepositoryPath = Dms.Dms.Provider.DocumentInfo.GetMoniker(id),
                    OriginalName = fileName
                };
            }
        }

        /// <summary>
        /// Links the item to a document of the project's share.
        /// </summary>
        public void BrowseConnectCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            {
                var browser = new ProjectShareBrowser
                {
                    ProjectShareVM = new ProjectShareVM(ProjectDocument, true) { Title = LocalizedStrings.ItemEditorViewModel_BrowseConnectCmdExecute_Select_Project_Share_Document }
                };
                if (browser.ShowDialog() != true)
                    return;

                // With files shown, folders can be chosen as well; choosing a folder returns here
                // without linking anything.
                var file = browser.SelectedItem as ProjectShare.File;
                if (file == null)
                    return;
                if (string.IsNullOrEmpty(Name))
                    Name = file.Name;
                // The share file's id string and path are stored. ParentRepositoryId keeps the id
                // of the parent folder, or null when the file has none.
                Document = new RepositoryObjectRef
                {
                    Repository = new Repository { RepositoryType = RepositoryType.ProjectShare },
                    RepositoryId = file.IdString,
                    RepositoryPath = file.Path,
                    OriginalName = file.Name,
                    ParentRepositoryId = file.Parent == null ? null : file.Parent.IdString
                };
            }
        }

        public void ApplyChangesToObject()
        {
            // The working reference is assigned as it is, so a null Document clears the item's
            // link.
            _item.Name = Name;
            _item.Document = Document;
        }
    }
}
