/*
 * Reuses the mappings node with ProjMapping in place of DocMapping. Its children are the project's
 * ProjMapping mappings, created mappings get that type, and import reads *.projmap files and
 * rejects mappings of any other type. Every override returns a constant, and the Name setter
 * ignores assignments.
 */
using PwdiProject;
using PwdiProjectPresentation.ProjectPresentation;

namespace PwdiProjectPresentation.NodeViewModels
{
    /// <summary>
    /// Fixed node under the project node that lists the project to document mappings.
    /// </summary>
    public class ProjectMappingsNodeViewModel : EnviromentMappingsNodeViewModel
    {
        public ProjectMappingsNodeViewModel(BaseTreeNodeWithCommandsVm parent, IProjectHolder ph) : base(parent, ph)
        {
        }

        public override string Name
        {
            get { return LocalizedStrings.ProjectMappingsNodeViewModel_Name_Project_Mappings; }
            set
            {
            }
        }

        protected override MappingType MappingType
        {
            get { return MappingType.ProjMapping; }
        }

        protected override string CreateTitle
        {
            get { return LocalizedStrings.ProjectMappingsNodeViewModel_CreateCmdExecute_Create_Mapping; }
        }

        protected override string ImportTitle
        {
            get { return LocalizedStrings.ProjectMappingsNodeViewModel_ImportCmdExecute_Select_project_mapping; }
        }

        protected override string Extension
        {
            // Gives the import filter "*.projmap|*.projmap".
            get { return "projmap"; }
        }
    }
}
