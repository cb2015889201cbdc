namespace PwdiProjectPresentation.Editors
{
    using System.Collections.Generic;
    using System.Linq;
    using PwdiProjectPresentation.Properties;
    using PwdiProjectPresentation.ProjectPresentation;

    /// <summary>
    /// View model for settings window - holds default source & maximum recent locations.
    /// </summary>
    public class SettingsViewModel : PropertyObservable
    {
        /// <summary>
        /// List of allowed settings values for source.
        /// </summary>
        private readonly List<DefSourceItem> _defaultSourceItemsValues = new List<DefSourceItem>()
                                                                        {
                                                                            new DefSourceItem() { Name = LocalizedStrings.SettingsViewModel__defaultSourceItemsValues_Do_Not_Use, SourceType = SourceType.NotSet },
                                                                            new DefSourceItem() { Name = LocalizedStrings.SettingsViewModel__defaultSourceItemsValues_CONNECT, SourceType = SourceType.Connect },
                                                                            new DefSourceItem() { Name = LocalizedStrings.SettingsViewModel__defaultSourceItemsValues_ProjectWise, SourceType = SourceType.ProjectWise }
                                                                        };

        /// <summary>
        /// List of allowed settings values for list size.
        /// </summary>
        private readonly List<int> _numberOfItemsValues = new List<int>() { 3, 5, 7, 12, 25 };

        /// <summary>
        /// Shoud we show the settings.
        /// </summary>
        private bool _settingsShown;

        /// <summary>
        /// Gets or sets the close settings command.
        /// </summary>
        public RelayCommand CloseCmd { get; set; }

        /// <summary>
        /// Initializes a new instance of the SettingsViewModel class.
        /// </summary>
        public SettingsViewModel()
        {
            // Close is always allowed, so the can-execute state never changes.
            this.CloseCmd = new RelayCommand(this.CloseCmdCanExecute, this.CloseCmdExecute);
        }

        /// <summary>
        /// Close settings command.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        public void CloseCmdExecute(object parameter)
        {
            this.SettingsShown = false;
        }

        /// <summary>
        /// Close settings command can execute.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>True.</returns>
        public bool CloseCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Setting is shown or not.
        /// </summary>
        public bool SettingsShown
        {
            get
            {
                return this._settingsShown;
            }

            set
            {
                if (this._settingsShown == value)
                {
                    return;
                }

                this._settingsShown = value;
                this.OnPropertyChanged(nameof(this.SettingsShown));

                if (this._settingsShown)
                {
                    // Settings may change elsewhere while hidden, so both values are re-read from
                    // the stored settings each time the panel opens.
                    this.OnPropertyChanged(nameof(this.SelectedSource));
                    this.OnPropertyChanged(nameof(this.SelectedRecentListSize));
                }
            }
        }

        /// <summary>
        /// Gets values for settings source.
        /// </summary>
        public List<DefSourceItem> AllowedSources
        {
            get
            {
                return this._defaultSourceItemsValues;
            }
        }

        /// <summary>
        /// Gets values for settings lsit size.
        /// </summary>
        public List<int> AllowedRecentListSizes
        {
            get
            {
                return this._numberOfItemsValues;
            }
        }

        /// <summary>
        /// Gets or sets selected source as current default value from settings.
        /// </summary>
        public DefSourceItem SelectedSource
        {
            get
            {
                // Stored as an int; a stored value that matches no SourceType gives null and the
                // combo shows no selection.
                return this.AllowedSources.FirstOrDefault(s => (int)s.SourceType == Settings.Default.DefaultProjectSource);
            }

            set
            {
                // Each pick is saved at once; a null value from the binding would throw here.
                Settings.Default.DefaultProjectSource = (int)value.SourceType;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Gets or sets selected recent list size as current default value from settings.
        /// </summary>
        public int SelectedRecentListSize
        {
            get
            {
                // The stored size may be any int, not only one of AllowedRecentListSizes.
                return Settings.Default.MaxListSize;
            }

            set
            {
                // Saved immediately with no check against the allowed sizes.
                Settings.Default.MaxListSize = value;
                Settings.Default.Save();
            }
        }
    }

    /// <summary>
    /// Item of the default-source combo: the shown text and the source it stands for.
    /// </summary>
    public class DefSourceItem
    {
        public string Name { get; set; }

        public ProjectPresentation.SourceType SourceType { get; set; }
    }
}
