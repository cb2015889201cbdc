using System.Collections.Generic;
using System.Linq;
using PwdiProjectPresentation.ProjectShare;
using PwdiProjectPresentationDocument;

namespace PwdiProjectPresentation.Browsers
{
    /// <summary>
    /// The share folders of the cloud project that a project document is associated with, as a
    /// tree whose root is the cloud project's root folder; with showFiles the files as well.
    /// </summary>
    public class ProjectShareVM
    {
        public ProjectShareVM(ProjectDocument doc, bool showFiles = false)
        {
            // The root folder of a cloud project has the project's own id.
            var projectId = doc.Project.ConnectProjectId;
            var root = ConnectClient.ConnectClient.Instance.GetParticularProjectFolder(projectId, projectId);
            Root = root == null ? new List<ProjectShareFolderNodeVM>() : new List<ProjectShareFolderNodeVM> { new ProjectShareFolderNodeVM(root, showFiles) };
        }

        public string Title { get; set; }

        public List<ProjectShareFolderNodeVM> Root { get; private set; }
    }

    /// <summary>
    /// One share folder (or file) of the tree; its subfolders, and files with showFiles, are read
    /// from the service on first use.
    /// </summary>
    public class ProjectShareFolderNodeVM
    {
        private List<ProjectShareFolderNodeVM> _children;
        private readonly bool _showFiles;

        public ProjectShareFolderNodeVM(ProjectShareObject obj, bool showFiles)
        {
            Object = obj;
            _showFiles = showFiles;
        }

        public ProjectShareObject Object { get; private set; }

        public string Name { get { return Object.Name; } }

        public List<ProjectShareFolderNodeVM> Children
        {
            get
            {
                var folder = Object as Folder;
                if (_children == null && folder != null)
                    _children = folder.Folders.Select(f => new ProjectShareFolderNodeVM(f, _showFiles))
                        .Concat((_showFiles ? folder.Files : Enumerable.Empty<File>()).Select(f => new ProjectShareFolderNodeVM(f, false))).ToList();
                return _children;
            }
        }
    }
}
