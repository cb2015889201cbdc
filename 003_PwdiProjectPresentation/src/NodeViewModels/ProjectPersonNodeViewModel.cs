using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using PwdiProject;
using PwdiProjectPresentation.Editors;
using PwdiProjectPresentation.ProjectPresentation;

namespace PwdiProjectPresentation.NodeViewModels
{
    /// <summary>
    /// Root of the persons tree, bound to the project like ProjectNodeViewModel. The project model
    /// holds no persons, so the node has no children.
    /// </summary>
    public class ProjectPersonNodeViewModel : BaseTreeNodeWithCommandsVm
    {
        public ProjectPersonNodeViewModel(BaseTreeNodeWithCommandsVm parent, Project p, IProjectHolder ph)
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
                            Name = LocalizedStrings.ItemNodeViewModel_UpdateContextMenu_Properties___,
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
                        Title = string.Format(LocalizedStrings.ProjectPersonNodeViewModel_EditorDialog_Project___0___Properties, Project.Name),
                        DataContext = Project
                    };
            }
        }
    }
}
