using System.Windows;
using System.Windows.Interop;
using PwdiProjectPresentation.ProjectPresentation;

namespace PwdiProjectPresentation.Browsers
{
    /// <summary>
    /// Lets the user pick a folder of the project's cloud share.
    /// </summary>
    public partial class ProjectShareBrowser
    {
        public ProjectShareBrowser()
        {
            new WindowInteropHelper(this) { Owner = ProjectBrowserViewModel.MainWindow };
            InitializeComponent();
        }

        public ProjectShareVM ProjectShareVM
        {
            get { return DataContext as ProjectShareVM; }
            set { DataContext = value; }
        }

        /// <summary>
        /// The chosen share folder or file (a ProjectShare.Folder or File), or null.
        /// </summary>
        public object SelectedItem
        {
            get { return (foldersTree.SelectedItem as ProjectShareFolderNodeVM)?.Object; }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Closes only once a folder is chosen.
            if (SelectedItem != null)
                DialogResult = true;
        }
    }
}
