/*
 * Dialog that edits the Attachment set as DataContext. On load, focus moves to the first focusable
 * control. OK pushes the name binding to its source only when the text box is not empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using PwdiProjectPresentation.ProjectPresentation;

namespace PwdiProjectPresentation.Editors
{
    /// <summary>
    /// Edits the Attachment given as DataContext in place; the name is written back only on OK.
    /// </summary>
    public partial class AttachmentEditorWindow : Window
    {
        public AttachmentEditorWindow()
        {
            new WindowInteropHelper(this)
            {
                Owner = ProjectBrowserViewModel.MainWindow
            };
            InitializeComponent();
            Loaded += delegate
            {
                // Typing can start without a click into the first field.
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            };
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // An empty name leaves the dialog open and writes nothing to the source.
            if (string.IsNullOrEmpty(txtName.Text))
                return;
            txtName.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            DialogResult = true;
            Close();
        }
    }
}
