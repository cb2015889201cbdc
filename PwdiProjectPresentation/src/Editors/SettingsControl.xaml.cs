namespace PwdiProjectPresentation.Editors
{
    /// <summary>
    /// Interaction logic for SettingsControl.xaml.
    /// </summary>
    public partial class SettingsControl
    {
        /// <summary>
        /// Initializes a new instance of the SettingsControl class.
        /// </summary>
        public SettingsControl()
        {
            // Layout is entirely in XAML; no code-behind logic.
            this.InitializeComponent();
        }
    }
}
