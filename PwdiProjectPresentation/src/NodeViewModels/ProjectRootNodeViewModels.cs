/*
 * Root nodes bound to the Project whose one menu item runs the base rename command with the
 * project as its parameter. The base uses a ProjectPropertiesWindow as its editor dialog, titled
 * with the subclass's format string filled with the project's name. The three subclasses supply
 * only the menu text and that title format.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using PwdiProject;
using PwdiProjectPresentation.Editors;
using PwdiProjectPresentation.ProjectPresentation;

namespace PwdiProjectPresentation.NodeViewModels
{
    /// <summary>
    /// Root of the areas, components or persons tree, bound to the project like
    /// ProjectNodeViewModel. The project model holds no areas or persons, and no node class shows
    /// the project's component types, so the node has no children; its menu offers the project's
    /// properties under its own title.
    /// </summary>
    public abstract class ProjectRootNodeViewModel : BaseTreeNodeWithCommandsVm
    {
        protected ProjectRootNodeViewModel(BaseTreeNodeWithCommandsVm parent, Project p, IProjectHolder ph)
            : base(parent, p, ph)
        {
            // Set after the base constructor has run, and shared by all three root kinds.
            Image = "/PwdiProjectPresentation;component/Images/project.png";
        }

        /// <summary>
        /// Read while the base constructor builds the menu, so a constant of the node's kind.
        /// </summary>
        protected abstract string PropertiesName { get; }

        /// <summary>
        /// Passed to string.Format with Project.Name as its only argument.
        /// </summary>
        protected abstract string EditorTitleFormat { get; }

        private Project Project
        {
            // The as-cast gives null if Object is not a Project; the constructor only accepts a
            // Project.
            get { return Object as Project; }
        }

        protected override void UpdateContextMenu()
        {
            _contextMenuItems = new List<ContextMenuItem>
                {
                    new ContextMenuItem
                        {
                            Name = PropertiesName,
                            Parameter = Object,
                            ItemCommand = new ObservableCommand(RenameCmdCanExecute,
                                                                RenameCmdExecute, Object, CommandId.Properties)
                        }
                };

            base.UpdateContextMenu();
        }

        public override ObservableCollection<BaseTreeNodeVm> Children
        {
            // Always empty; created on the first read, and the same instance is returned
            // afterwards.
            get { return _children ?? (_children = new ObservableCollection<BaseTreeNodeVm>()); }
        }

        protected override Window EditorDialog
        {
            get
            {
                // Each read builds a new window, so every edit gets a fresh dialog bound to the
                // project itself.
                return new ProjectPropertiesWindow
                    {
                        Title = string.Format(EditorTitleFormat, Project.Name),
                        DataContext = Project
                    };
            }
        }
    }

    public class ProjectAreasNodeViewModel : ProjectRootNodeViewModel
    {
        public ProjectAreasNodeViewModel(BaseTreeNodeWithCommandsVm parent, Project p, IProjectHolder ph)
            : base(parent, p, ph)
        {
        }

        protected override string PropertiesName => LocalizedStrings.ProjectAreasNodeViewModel_UpdateContextMenu_Properties___;

        protected override string EditorTitleFormat => LocalizedStrings.ProjectAreasNodeViewModel_EditorDialog_Project___0___Properties;
    }

    public class ProjectComponentsNodeViewModel : ProjectRootNodeViewModel
    {
        public ProjectComponentsNodeViewModel(BaseTreeNodeWithCommandsVm parent, Project p, IProjectHolder ph)
            : base(parent, p, ph)
        {
        }

        /// <summary>
        /// Components and persons share the generic item Properties text, while areas have their
        /// own.
        /// </summary>
        protected override string PropertiesName => LocalizedStrings.ItemNodeViewModel_UpdateContextMenu_Properties___;

        protected override string EditorTitleFormat => LocalizedStrings.ProjectComponentsNodeViewModel_EditorDialog_Project___0___Properties;
    }

    public class ProjectPersonNodeViewModel : ProjectRootNodeViewModel
    {
        public ProjectPersonNodeViewModel(BaseTreeNodeWithCommandsVm parent, Project p, IProjectHolder ph)
            : base(parent, p, ph)
        {
        }

        protected override string PropertiesName => LocalizedStrings.ItemNodeViewModel_UpdateContextMenu_Properties___;

        protected override string EditorTitleFormat => LocalizedStrings.ProjectPersonNodeViewModel_EditorDialog_Project___0___Properties;
    }
}
