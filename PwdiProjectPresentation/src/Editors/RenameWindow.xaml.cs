/*
 * Code-behind for a modal rename dialog. It attaches itself to the host's main window, moves focus
 * forward on load, selects the initial text on the first change, and enables OK only while the
 * name is not empty. OK sets DialogResult to true; Cancel only closes, so ShowDialog returns
 * false.
 */
namespace PwdiProjectPresentation.Editors
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using ProjectPresentation;

    /// <summary>
    /// Interaction logic for RenameWindow.xaml
    /// </summary>
    public partial class RenameWindow : Window
    {
        #region Private Fields

        private bool _textSetupMade = false;

        #endregion
        public RenameWindow()
        {
            // The interop helper takes a native window handle as owner, which lets the dialog be
            // owned by the host's main window.
            var wind = new System.Windows.Interop.WindowInteropHelper(this);
            wind.Owner = ProjectBrowserViewModel.MainWindow;
            InitializeComponent();
            Loaded += (sender, e) => MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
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

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The flag makes only the first text change select all of the text; after that, edits
            // keep the caret where the user left it.
            if (!_textSetupMade)
            {
                _textSetupMade = true;
                txtName.SelectAll();
            }
            // An empty name disables OK, so the dialog cannot return true with no name.
            Ok.IsEnabled = !string.IsNullOrEmpty(txtName.Text);
        }
    }
}
