/*
 * Dialog that asks which storage the project should use, with SelectSourceDlg first deciding
 * whether asking is needed at all. The selection lives in a SelectSourceVm set as the DataContext,
 * and OK returns the selected type, which can also be remembered as the default.
 */
using System;
using System.Windows;
using System.Windows.Input;
using PwdiProjectPresentation.Properties;

namespace PwdiProjectPresentation.ProjectPresentation
{
    public partial class SelectSource
    {
        public SelectSource(IntPtr mainWindow)
        {
            // Sets the native window handle as owner so the dialog stays in front of that window.
            new System.Windows.Interop.WindowInteropHelper(this) { Owner = mainWindow };
            InitializeComponent();
            Loaded += (sender, e) => MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        public static SourceType? SelectSourceDlg(ProjectBrowserViewModel model)
        {
            // Projects that cannot be hosted on a share go to ProjectWise, and a stored default
            // skips the dialog, so the user is asked only when both checks pass.
            if (!model.ProjectCanBeHostedOnShare)
                return SourceType.ProjectWise;
            if (Settings.Default.DefaultProjectSource != (int)SourceType.NotSet)
                return (SourceType)Settings.Default.DefaultProjectSource;

            var dlg = new SelectSource(ProjectBrowserViewModel.MainWindow) { SelectSourceVm = new SelectSourceVm() };
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                if (dlg.SelectSourceVm.DefaultIsSet)
                    Settings.Default.DefaultProjectSource = (int)dlg.SelectSourceVm.SelectedSource.Type;
                return dlg.SelectSourceVm.SelectedSource.Type;
            }
            // Null means the dialog closed without OK, because Cancel never sets DialogResult.
            return null;
        }

        public SelectSourceVm SelectSourceVm
        {
            get { return DataContext as SelectSourceVm; }
            set { DataContext = value; }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if(SelectSourceVm.SelectedSource != null)
                Ok_Click(sender, null);
        }
    }
}
