using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using PwdiProject;
using PwdiProjectPresentation.Editors;
using PwdiProjectPresentation.ProjectPresentation;

namespace PwdiProjectPresentation.NodeViewModels
{
    /// <summary>
    /// Root of the areas tree, bound to the project like ProjectNodeViewModel. The project model
    /// holds no areas, so the node has no children.
    /// </summary>
    public class ProjectAreasNodeViewModel : BaseTreeNodeWithCommandsVm
    {
        public ProjectAreasNodeViewModel(BaseTreeNodeWithCommandsVm parent, Project p, IProjectHolder ph)
            : base(parent, p, ph)
        {
            Image = "/PwdiProjectPresentation;component/Images/project.png";
        }

        private Project Project
        {
            get { return Object as Project; }
        }

        protected override void UpdateContextMenu()
        {
            _contextMenuItems = new List<ContextMenuItem>
                {
                    new ContextMenuItem
                        {
                            Name = LocalizedStrings.ProjectAreasNodeViewModel_UpdateContextMenu_Properties___,
                            Parameter = Object,
                            ItemCommand = new ObservableCommand(RenameCmdCanExecute,
                                                                RenameCmdExecute, Object, CommandId.Properties)
                        }
                };

            base.UpdateContextMenu();
        }

        public override ObservableCollection<BaseTreeNodeVm> Children
        {
            get { return _children ?? (_children = new ObservableCollection<BaseTreeNodeVm>()); }
        }

        protected override Window EditorDialog
        {
            get
            {
                return new ProjectPropertiesWindow
                    {
                        Title = string.Format(LocalizedStrings.ProjectAreasNodeViewModel_EditorDialog_Project___0___Properties, Project.Name),
                        DataContext = Project
                    };
            }
        }
    }
}
