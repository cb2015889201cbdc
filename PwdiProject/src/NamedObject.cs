using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace PwdiProject
{
    /// <summary>
    /// Base of every object of the project model. The Id is new for each object and is kept in the
    /// project file, so an object keeps it across save and load.
    /// </summary>
    public class NamedObject
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }
    }

    /// <summary>
    /// An object that other project items can be attached to.
    /// </summary>
    public class NamedWithAttachments : NamedObject
    {
        [Browsable(false)]
        public List<Attachment> Attachments { get; } = new List<Attachment>();
    }

    /// <summary>
    /// A reference from its master object to an item of the same project.
    /// </summary>
    public class Attachment : NamedObject
    {
        [Browsable(false)]
        public ProjectItem ProjectItem { get; set; }

        [Browsable(false)]
        public NamedWithAttachments MasterObject { get; set; }

        public InformationType AttachmentType { get; set; }

        /// <summary>
        /// The id of the referenced item's document; null when the item has no document.
        /// </summary>
        [Browsable(false)]
        public string RepositoryId { get { return ProjectItem?.Document?.RepositoryId; } }
    }

    public class ComponentType : NamedObject
    {
    }

    public class Component : NamedObject
    {
        public ComponentType Type { get; set; }
    }

    /// <summary>
    /// Objects that sit in a project folder.
    /// </summary>
    public interface IWithParentFolder
    {
        /// <summary>
        /// The folders from the top level down to the one that holds the object; a new list on
        /// every read.
        /// </summary>
        List<ProjectFolder> PresentationPath { get; }
    }

    /// <summary>
    /// Holders of folders whose order the user may change.
    /// </summary>
    public interface IMovableChildFolders
    {
        bool CanMoveChlidFolders { get; }

        /// <summary>
        /// Moves folder in front of before among the children; a null before moves it to the end.
        /// Returns true when the order changed.
        /// </summary>
        bool MoveChlidFolderBefore(ProjectFolder folder, ProjectFolder before);
    }

    public interface ILinkedItem
    {
        bool IsProjectShareMapped { get; }
    }
}
