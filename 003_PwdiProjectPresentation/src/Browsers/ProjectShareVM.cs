using System.Collections.Generic;
using System.Linq;
using PwdiProjectPresentation.ProjectShare;
using PwdiProjectPresentationDocument;

namespace PwdiProjectPresentation.Browsers
{
    /// <summary>
    /// The share folders of the cloud project that a project document is associated with, as a
    /// tree whose root is the cloud project's root folder.
    /// </summary>
    public class ProjectShareVM
    {
        public ProjectShareVM(ProjectDocument doc)
        {
            // The root folder of a cloud project has the project's own id.
            var projectId = doc.Project.ConnectProjectId;
            var root = ConnectClient.ConnectClient.Instance.GetParticularProjectFolder(projectId, projectId);
            Root = root == null ? new List<ProjectShareFolderNodeVM>() : new List<ProjectShareFolderNodeVM> { new ProjectShareFolderNodeVM(root) };
        }

        public string Title { get; set; }

        public List<ProjectShareFolderNodeVM> Root { get; private set; }
    }

    /// <summary>
    /// One share folder of the tree; its subfolders are read from the service on first use.
    /// </summary>
    public class ProjectShareFolderNodeVM
    {
        private List<ProjectShareFolderNodeVM> _children;

        public ProjectShareFolderNodeVM(Folder folder)
        {
            Folder = folder;
        }

        public Folder Folder { get; private set; }

        public string Name { get { return Folder.Name; } }

        public List<ProjectShareFolderNodeVM> Children
        {
            get { return _children ?? (_children = Folder.Folders.Select(f => new ProjectShareFolderNodeVM(f)).ToList()); }
        }
    }
}
