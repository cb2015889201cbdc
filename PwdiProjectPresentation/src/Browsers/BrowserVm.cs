/*
 * Builds the tree that the item picker binds to. Folders wraps each top-level project folder in a
 * BrowserNodeVm, and each node creates its child nodes the first time Children is read: subfolders
 * first, then the items that pass Shows, ordered by name. Every node keeps the BrowserVm, so the
 * flags are read when a folder is first expanded. SelectedItem holds the model object the view
 * reports, and CanSelect is derived from it and from OnlyItemsSelectable. Set the flags before the
 * tree is expanded, because nodes built earlier keep the children they already made.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PwdiProject;
using PwdiProjectPresentation.Converters;
using PwdiProjectPresentation.NodeViewModels;

namespace PwdiProjectPresentation.Browsers
{
    /// <summary>
    /// View model of the project items browser: the project's folders as a tree, optionally with
    /// their items, and the object the user picked.
    /// </summary>
    public class BrowserVm : PropertyObservable
    {
        private NamedObject _selectedItem;

        public Project Project { get; set; }

        public bool ShowProjectItems { get; set; }

        /// <summary>
        /// Only items linked to a document are shown.
        /// </summary>
        public bool OnlyMappedAllowed { get; set; }

        /// <summary>
        /// Folders can be opened but not picked.
        /// </summary>
        public bool OnlyItemsSelectable { get; set; }

        /// <summary>
        /// Each read makes a fresh set of root nodes with no parent, so the state of nodes from an
        /// earlier read is not carried over.
        /// </summary>
        public IEnumerable<BrowserNodeVm> Folders
        {
            get { return Project.Folders.Select(f => new BrowserNodeVm(this, null, f)); }
        }

        public NamedObject SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                // CanSelect has no setter, so its change is announced here whenever the selection
                // changes.
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => SelectedItem));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanSelect));
            }
        }

        public bool CanSelect
        {
            // Example: with OnlyItemsSelectable true, a ProjectFolder gives false and a
            // ProjectItem gives true. Null or any other NamedObject always gives false.
            get { return _selectedItem is ProjectItem || (_selectedItem is ProjectFolder && !OnlyItemsSelectable); }
        }

        internal bool Shows(ProjectItem item)
        {
            // Example: with ShowProjectItems and OnlyMappedAllowed both true, an item whose
            // Document is null is hidden. With OnlyMappedAllowed false every item shows, and with
            // ShowProjectItems false no item shows.
            return ShowProjectItems && (!OnlyMappedAllowed || item.Document != null);
        }
    }

    /// <summary>
    /// A folder or item of the browser's tree.
    /// </summary>
    public class BrowserNodeVm : BaseTreeNodeVm
    {
        private readonly BrowserVm _browser;

        public BrowserNodeVm(BrowserVm browser, BaseTreeNodeVm parent, NamedObject obj) : base(parent, obj)
        {
            _browser = browser;
            var folder = obj as ProjectFolder;
            // Anything that is not a ProjectFolder, which here means an item, gets the attachment
            // icon.
            Image = folder != null
                ? FolderRoleToImageConverter.GetImage(folder.FolderRole)
                : "/PwdiProjectPresentation;component/Images/attachment.png";
        }

        public override ObservableCollection<BaseTreeNodeVm> Children
        {
            get
            {
                var folder = Object as ProjectFolder;
                // Children are built only once. Later changes to the folder's contents or to the
                // browser flags show up only after _children is cleared. For item nodes this stays
                // null, so items are leaves.
                if (_children == null && folder != null)
                {
                    _children = new ObservableCollection<BaseTreeNodeVm>();
                    foreach (var f in folder.Folders)
                    {
                        _children.Add(new BrowserNodeVm(_browser, this, f));
                    }
                    foreach (var item in folder.Items.Where(_browser.Shows).OrderBy(i => i.Name))
                    {
                        _children.Add(new BrowserNodeVm(_browser, this, item));
                    }
                }
                return _children;
            }
        }
    }
}
