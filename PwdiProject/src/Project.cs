using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace PwdiProject
{
    /// <summary>
    /// The project file model. Folders form the tree; every item is also kept in the project's own
    /// flat list, so callers add an item to its folder and to the project.
    /// </summary>
    public class Project : NamedObject, IMovableChildFolders
    {
        private readonly List<ProjectFolder> _folders = new List<ProjectFolder>();
        private readonly List<ProjectItem> _items = new List<ProjectItem>();

        /// <summary>
        /// Binds the model to the project file at projectPath; nothing is read until Load.
        /// </summary>
        public Project(string projectPath)
        {
            ProjectPath = projectPath;
        }

        public string ProjectPath { get; }

        public string Description { get; set; }

        public string ConnectProjectId { get; set; }

        public string ConnectProjectName { get; set; }

        public bool UseCopyInsteadSymbolicLink { get; set; }

        public bool UpdateProjectOnOpen { get; set; }

        /// <summary>
        /// The format version of the file read by Load; empty when it was not a project file.
        /// </summary>
        public string LoadedVersion { get; private set; }

        public IEnumerable<ProjectFolder> Folders { get { return _folders; } }

        public IEnumerable<ProjectItem> ItemsFlat { get { return _items; } }

        public List<Mapping> Mappings { get; } = new List<Mapping>();

        public List<ComponentType> ComponentTypes { get; } = new List<ComponentType>();

        public bool CanMoveChlidFolders { get { return _folders.Count > 1; } }

        public void Add(ProjectFolder folder)
        {
            folder.ParentFolder = null;
            folder.Project = this;
            _folders.Add(folder);
        }

        public void Add(ProjectItem item)
        {
            _items.Add(item);
        }

        /// <summary>
        /// Removes a top-level folder; a subfolder is removed through its parent folder.
        /// </summary>
        public void Remove(ProjectFolder folder)
        {
            _folders.Remove(folder);
        }

        public void Remove(ProjectItem item)
        {
            _items.Remove(item);
        }

        public void Remove(Mapping mapping)
        {
            Mappings.Remove(mapping);
        }

        /// <summary>
        /// All folders at every level, parents before their children.
        /// </summary>
        public IEnumerable<ProjectFolder> GetAllFolders()
        {
            var folders = new List<ProjectFolder>();
            foreach (var folder in _folders)
            {
                folders.Add(folder);
                folder.CollectChildren(folders, new List<ProjectItem>());
            }
            return folders;
        }

        public bool MoveChlidFolderBefore(ProjectFolder folder, ProjectFolder before)
        {
            return ProjectFolder.MoveBefore(_folders, folder, before);
        }

        /// <summary>
        /// Reads the project file into this instance and returns every object of the project by Id,
        /// the project itself included. A file that is not a project file leaves the project empty.
        /// </summary>
        public Dictionary<Guid, NamedObject> Load()
        {
            _folders.Clear();
            _items.Clear();
            Mappings.Clear();
            ComponentTypes.Clear();
            LoadedVersion = "";
            var objects = new Dictionary<Guid, NamedObject>();
            XElement root = null;
            try
            {
                root = XDocument.Load(ProjectPath).Root;
            }
            catch (XmlException)
            {
            }
            if (root != null && root.Name == ProjectFile.RootName)
            {
                LoadedVersion = (string)root.Attribute("Version") ?? "";
                ProjectFile.Read(this, root, objects);
            }
            objects[Id] = this;
            return objects;
        }

        /// <summary>
        /// Writes the project file; false when it could not be written.
        /// </summary>
        public bool Save()
        {
            return SaveAs(ProjectPath);
        }

        /// <summary>
        /// Writes the project to another file; the project stays bound to its own file.
        /// </summary>
        public bool SaveAs(string path)
        {
            return ProjectFile.Save(ProjectFile.Write(this), path);
        }
    }
}
