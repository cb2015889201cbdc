/*
 * Supplies the choices for the source dialog: two fixed SourceVm entries, one for the share
 * location marked as preview and one for a ProjectWise datasource. SelectedSource holds the user's
 * pick, and DefaultIsSet records whether that pick should become the stored default.
 */
using System.Collections.Generic;

namespace PwdiProjectPresentation.ProjectPresentation
{
    public class SourceVm : PropertyObservable
    {
        public string Name { get;  set; }
        public string Image { get;  set; }
        public SourceType Type { get; set; }
        public bool IsPreview { get; set; }
        public string Tooltip { get; set; }
    }

    public class SelectSourceVm : PropertyObservable
    {
        private SourceVm _selectedSource;

        public SelectSourceVm()
        {
            Sources = new List<SourceVm>
            {
                new SourceVm
                {
                    Name = LocalizedStrings.SelectSourceVM_SelectSourceVM_CONNECT,
                    Image = "/PwdiProjectPresentation;component/Images/ProjectShare32.png",
                    Type = SourceType.Connect,
                    Tooltip = LocalizedStrings.SelectSourceVm_SelectSourceVm_Place_the_project_on_ProjectWise_Share__Technology_Preview_ ,
                    IsPreview = true
                },
                new SourceVm
                {
                    Name = LocalizedStrings.SelectSourceVM_SelectSourceVM_ProjectWise,
                    Image = "/PwdiProjectPresentation;component/Images/Pw32.png",
                    Tooltip = LocalizedStrings.SelectSourceVm_SelectSourceVm_Place_the_project_on_ProjectWise_datasource,
                    Type = SourceType.ProjectWise
                }
            };
        }

        public List<SourceVm> Sources { get; set; }

        public SourceVm SelectedSource
        {
            get { return _selectedSource; }
            set
            {
                _selectedSource = value;
                // Notifying CanSelect lets bindings that depend on having a selection update
                // whenever the selection changes.
                OnPropertyChanged(() => CanSelect);
            }
        }

        /// <summary>
        /// SelectSourceDlg reads this only after OK; when it is true, the chosen type is written to
        /// the DefaultProjectSource setting.
        /// </summary>
        public bool DefaultIsSet { get; set; }

        public bool CanSelect
        {
            get { return SelectedSource != null; }
        }
    }
}
