namespace PwdiProjectPresentation.Editors
{
    using System.Windows;
    using System.Windows.Input;
    using PwdiProjectPresentation.ProjectPresentation;

    /// <summary>
    /// Interaction logic for ProjectPropertiesWindow.xaml.
    /// </summary>
    public partial class ProjectPropertiesWindow
    {
        /// <summary>
        /// Initializes a new instance of the ProjectPropertiesWindow class.
        /// </summary>
        public ProjectPropertiesWindow()
        {
            // The owner is set through the interop helper before InitializeComponent so the dialog
            // is modal over the main application window, which is a native handle.
            var helper = new System.Windows.Interop.WindowInteropHelper(this);
            helper.Owner = ProjectBrowserViewModel.MainWindow;

            this.InitializeComponent();

            // Moving focus on load puts the keyboard on the first control instead of the window
            // itself.
            this.Loaded += (sender, e) =>
            {
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            };
        }

        /// <summary>
        /// Ok button click event handler.
        /// </summary>
        /// <param name="sender">Object that invoked event.</param>
        /// <param name="e">Event argument object.</param>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog already closes it; Close
            // follows for the plain Show case.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Cancel button click event handler.
        /// </summary>
        /// <param name="sender">Object that invoked event.</param>
        /// <param name="e">Event argument object.</param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without a DialogResult makes ShowDialog return false, the cancel outcome.
            this.Close();
        }
    }
}
