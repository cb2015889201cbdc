/*
 * Dialog over the ItemEditorViewModel given as DataContext. OK with a non-empty name sets
 * DialogResult true, copies the edits into the item and closes. On load, focus moves to the first
 * focusable control.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using PwdiProjectPresentation.ProjectPresentation;

namespace PwdiProjectPresentation.Editors
{
    /// <summary>
    /// Dialog over an ItemEditorViewModel; OK applies the edits to the item.
    /// </summary>
    public partial class ItemEditorWindow : Window
    {
        public ItemEditorWindow()
        {
            new WindowInteropHelper(this)
            {
                Owner = ProjectBrowserViewModel.MainWindow
            };
            InitializeComponent();
            new WindowLocationHolder(this, "ItemEditor", false);
            Loaded += delegate
            {
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            };
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // An item needs a name.
            if (string.IsNullOrEmpty(txtName.Text))
                return;
            // The check reads the text box itself, not the view model. DataContext must be an
            // ItemEditorViewModel, otherwise the cast gives null and the call throws.
            DialogResult = true;
            (DataContext as ItemEditorViewModel).ApplyChangesToObject();
            Close();
        }
    }
}
