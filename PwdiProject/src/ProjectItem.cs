using System.Collections.Generic;
using System.ComponentModel;

namespace PwdiProject
{
    public class ProjectItem : NamedWithAttachments, IWithParentFolder
    {
        [Browsable(false)]
        public ProjectFolder ParentFolder { get; set; }

        /// <summary>
        /// The document the item stands for; null when it has none.
        /// </summary>
        [Browsable(false)]
        public RepositoryObjectRef Document { get; set; }

        public Phase Phase { get; set; }

        public InformationType Type { get; set; }

        /// <summary>
        /// The document version the item is fixed to; null when it follows the latest one, "#0"
        /// when the version is not to be shown.
        /// </summary>
        public string Version { get; set; }

        public bool IsPwMapped { get { return Document?.Repository.RepositoryType == RepositoryType.DMS; } }

        public bool IsProjectShareMapped { get { return Document?.Repository.RepositoryType == RepositoryType.ProjectShare; } }

        [Browsable(false)]
        public List<ProjectFolder> PresentationPath { get { return ProjectFolder.PathTo(ParentFolder); } }
    }
}
