using System.Collections.Generic;
using System.ComponentModel;

namespace PwdiProject
{
    public class ProjectFolder : NamedObject, IWithParentFolder, IMovableChildFolders, ILinkedItem
    {
        private readonly List<ProjectFolder> _folders = new List<ProjectFolder>();
        private readonly List<ProjectItem> _items = new List<ProjectItem>();
        private Project _project;

        public FolderRole FolderRole { get; set; }

        /// <summary>
        /// The owning project; a subfolder takes it from its parent.
        /// </summary>
        [Browsable(false)]
        public Project Project
        {
            get { return ParentFolder != null ? ParentFolder.Project : _project; }
            set { _project = value; }
        }

        /// <summary>
        /// Null for a top-level folder.
        /// </summary>
        [Browsable(false)]
        public ProjectFolder ParentFolder { get; set; }

        /// <summary>
        /// The repository folder the folder is linked to; null when it is not linked.
        /// </summary>
        [Browsable(false)]
        public RepositoryObjectRef MappedRepositoryFolder { get; set; }

        /// <summary>
        /// The folder's content is filled from its linked repository folder.
        /// </summary>
        public bool PopulateWithBoundContent { get; set; }

        /// <summary>
        /// Name template with $Parameter$ placeholders.
        /// </summary>
        public string NamingRule { get; set; }

        [Browsable(false)]
        public Mapping AttributeMapping { get; set; }

        public bool CreateVersionsOnPublish { get; set; }

        /// <summary>
        /// Local folder that receives links or copies of the folder's documents.
        /// </summary>
        public string MappedLocalFolder { get; set; }

        public bool UsesMappedLocalFolder { get; set; }

        [Browsable(false)]
        public IEnumerable<ProjectFolder> Folders { get { return _folders; } }

        [Browsable(false)]
        public IEnumerable<ProjectItem> Items { get { return _items; } }

        public bool IsPwMapped { get { return MappedRepositoryFolder?.Repository.RepositoryType == RepositoryType.DMS; } }

        public bool IsProjectShareMapped { get { return MappedRepositoryFolder?.Repository.RepositoryType == RepositoryType.ProjectShare; } }

        public string LinkedPath { get { return MappedRepositoryFolder?.RepositoryPath; } }

        [Browsable(false)]
        public List<ProjectFolder> PresentationPath { get { return PathTo(ParentFolder); } }

        public bool CanMoveChlidFolders { get { return _folders.Count > 1; } }

        public void Add(ProjectFolder folder)
        {
            folder.ParentFolder = this;
            _folders.Add(folder);
        }

        public void Add(ProjectItem item)
        {
            item.ParentFolder = this;
            _items.Add(item);
        }

        public void Remove(ProjectFolder folder)
        {
            if (_folders.Remove(folder))
                folder.ParentFolder = null;
        }

        public void Remove(ProjectItem item)
        {
            if (_items.Remove(item))
                item.ParentFolder = null;
        }

        /// <summary>
        /// Adds every folder below this one to folders and every item in this folder or below it to
        /// items.
        /// </summary>
        public void CollectChildren(List<ProjectFolder> folders, List<ProjectItem> items)
        {
            items.AddRange(_items);
            foreach (var folder in _folders)
            {
                folders.Add(folder);
                folder.CollectChildren(folders, items);
            }
        }

        public bool MoveChlidFolderBefore(ProjectFolder folder, ProjectFolder before)
        {
            return MoveBefore(_folders, folder, before);
        }

        internal static bool MoveBefore(List<ProjectFolder> folders, ProjectFolder folder, ProjectFolder before)
        {
            var from = folders.IndexOf(folder);
            if (from < 0 || folder == before)
                return false;
            folders.RemoveAt(from);
            var to = before == null ? folders.Count : folders.IndexOf(before);
            if (to < 0)
                to = from;
            folders.Insert(to, folder);
            return to != from;
        }

        /// <summary>
        /// The folders from the top level down to folder, folder included.
        /// </summary>
        internal static List<ProjectFolder> PathTo(ProjectFolder folder)
        {
            var path = new List<ProjectFolder>();
            for (var f = folder; f != null; f = f.ParentFolder)
                path.Insert(0, f);
            return path;
        }
    }
}
