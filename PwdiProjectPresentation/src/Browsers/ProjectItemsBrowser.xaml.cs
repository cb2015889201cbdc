/*
 * Window over the BrowserVm given as DataContext. Tree selection changes are copied into
 * BrowserVm.SelectedItem, and OK closes with DialogResult true so the caller can read SelectedItem
 * afterwards. BrowserVm must be set before the tree raises selection events, since both the
 * handler and SelectedItem dereference it.
 */
using System.Windows;
using System.Windows.Interop;
using PwdiProjectPresentation.NodeViewModels;
using PwdiProjectPresentation.ProjectPresentation;

namespace PwdiProjectPresentation.Browsers
{
    /// <summary>
    /// Lets the user pick a folder or item of the project; SelectedItem is the model object.
    /// </summary>
    public partial class ProjectItemsBrowser : Window
    {
        public ProjectItemsBrowser()
        {
            // Makes the main window the native owner of this dialog before its content is loaded.
            new WindowInteropHelper(this)
            {
                Owner = ProjectBrowserViewModel.MainWindow
            };
            InitializeComponent();
        }

        public BrowserVm BrowserVm
        {
            get { return DataContext as BrowserVm; }
            set { DataContext = value; }
        }

        public object SelectedItem
        {
            get { return BrowserVm.SelectedItem; }
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var node = e.NewValue as BaseTreeNodeVm;
            // A cleared selection sets null, which makes CanSelect false.
            BrowserVm.SelectedItem = node == null ? null : node.Object;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
