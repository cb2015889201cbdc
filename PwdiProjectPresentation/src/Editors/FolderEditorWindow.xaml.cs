/*
 * Code-behind for a folder editor dialog whose FolderEditorViewModel is held as the DataContext.
 * OK first checks that a mapped local folder for external content is an absolute path. If it is
 * not, OK shows an error and leaves the dialog open; otherwise it sets DialogResult, applies the
 * view model's changes and closes. Double-clicking a parameter node inserts its expression into
 * the naming rule at the caret.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using PwdiProject;
using PwdiProjectPresentation.Messages;
using PwdiProjectPresentation.Parameters;
using PwdiProjectPresentation.ProjectPresentation;

namespace PwdiProjectPresentation.Editors
{
    using System.IO;

    partial class FolderEditorWindow
    {
        public FolderEditorWindow()
        {
            // The helper object is not kept; its only effect is making the main window this
            // window's owner.
            new WindowInteropHelper(this)
            {
                Owner = ProjectBrowserViewModel.MainWindow
            };
            InitializeComponent();
            new WindowLocationHolder(this, "FolderEditor", false);
            Loaded += delegate
            {
                // Once loaded, keyboard focus moves to the first focusable control.
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            };
        }

        // ReSharper disable once InconsistentNaming
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Check the value of the local directory
            if (FolderEditorViewModel.Role == FolderRole.ExternalContent
                && FolderEditorViewModel.CanChangeLocalCacheFolder
                && FolderEditorViewModel.UsesMappedLocalFolder)
            {
                string localDirectory = FolderEditorViewModel.MappedLocalFolder;
                // A null folder passes, and so does "C:\cache"; a relative path such as "cache" is
                // rejected.
                if (localDirectory != null && !Path.IsPathRooted(localDirectory))
                {
                    Ump.Provider.MsgBox(
                        string.Format(LocalizedStrings.IncorrectPathasBinding, localDirectory),
                        LocalizedStrings.FolderEditorWindow_Ok_Click_Folder_Editor,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    return;
                }
            }
            DialogResult = true;
            // Changes reach the edited object only on this path; Cancel closes without applying
            // them.
            FolderEditorViewModel.ApplyChangesToObject();
            Close();
        }

        // ReSharper disable once InconsistentNaming
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public FolderEditorViewModel FolderEditorViewModel
        {
            // Reads null if the DataContext is not a FolderEditorViewModel.
            get { return DataContext as FolderEditorViewModel; }
            set { DataContext = value; }
        }

        private void TreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if ((sender as System.Windows.Controls.TreeView)?.SelectedItem is ParameterNodeVm valueItem)
            {
                // A null rule becomes empty so that Insert can be called on it.
                if (FolderEditorViewModel.NamingRule == null)
                    FolderEditorViewModel.NamingRule = string.Empty;
                // The caret is saved first, then set after the inserted text: caret 3 plus an
                // expression of length 5 gives 8.
                int selectedPosition = tbNaming.CaretIndex;
                FolderEditorViewModel.NamingRule =
                    FolderEditorViewModel.NamingRule.Insert(tbNaming.CaretIndex, valueItem.Expression);
                tbNaming.CaretIndex = selectedPosition + valueItem.Expression.Length;

                FolderEditorViewModel.IsPopupOpened = false;
                tbNaming.Focus();
            }
        }
    }
}
