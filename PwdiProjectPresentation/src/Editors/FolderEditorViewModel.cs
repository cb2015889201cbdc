/*
 * Edits one ProjectFolder for a folder editor. It exposes the folder's fields as properties that
 * raise change notifications, and it can map the folder to a DMS folder, a Project Share folder or
 * a local or network path, or clear that mapping. Each browse or reset command writes a new
 * MappedRepositoryFolder, clears the cached required environment and then raises notifications for
 * every derived flag, because those flags are recomputed from Folder each time they are read and
 * nothing else would tell the view. Folder, Project and ProjectDocument must be assigned before
 * the view reads most members, since the members dereference them directly. ApplyChangesToObject
 * is the last step: it fills a bound folder with items from its mapped repository.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using PwdiProject;
using PwdiProjectPresentation.ConnectClient;
using PwdiProjectPresentation.Messages;
using PwdiProjectPresentation.Parameters;
using PwdiProjectPresentation.ProjectShare;
using PwdiProjectPresentation.Browsers;
using PwdiProjectPresentation.Utils;
using PwdiProjectPresentationDocument;
using Dms = PwdiProjectPresentationDms;

namespace PwdiProjectPresentation.Editors
{
    /// <summary>
    /// Nearly all getters read through to Folder or Project. Only the required mapping environment,
    /// the local-cache flag and the parameter tree are cached here. Setters write to Folder and
    /// then notify.
    /// </summary>
    public class FolderEditorViewModel : PropertyObservable
    {
        /// <summary>
        /// When the assigned folder is mapped to the DMS, this looks up the connection for the
        /// mapped id and logs in if needed, then resolves the folder's environment name into
        /// FolderEnvironment. If there is no connection or the login fails, FolderEnvironment keeps
        /// its previous value. No notification is raised for Folder itself.
        /// </summary>
        public ProjectFolder Folder {
            get => _folder;
            set {
                _folder = value;
                if (_folder.IsPwMapped) {
                    var conn = Dms.Dms.Provider.GetConnectionByFolder(Folder.MappedRepositoryFolder.RepositoryId);
                    if (conn != null) {
                        if (!conn.IsLoggedIn) conn.Login();
                        if (conn.IsLoggedIn) {
                            var env = Dms.Dms.Provider.Environment.GetFolderEnvironment(Folder.MappedRepositoryFolder.RepositoryId, conn.Environments);
                            FolderEnvironment = env != null ? env.Name : LocalizedStrings.FolderEditorViewModel_Folder__none_;
                            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => FolderEnvironment));
                            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => NeedsMappingWithEnvironment));
                        }
                    }
                }
            }
        }
        public Project Project { get; set; }

        public IParameterProvider ParameterProvider { get; set; }

        public ProjectDocument ProjectDocument { get; set; }

        /// <summary>
        /// Sentinel that stands for "no mapping" and is compared by reference. It is always the
        /// first entry of Mappings, and it is stored in Folder.AttributeMapping as null.
        /// </summary>
        readonly Mapping _noMappingSelected = new Mapping { Name = null };

        private ProjectFolder _folder;
        /// <summary>
        /// Cache behind RequiredMappingEnvironment, where null means not yet computed. The browse
        /// and reset commands set it back to null so that the next read looks the environment up
        /// again.
        /// </summary>
        private string _requiredMappingEnv;
        /// <summary>
        /// Stays null until CanChangeLocalCacheFolder is first read. Nothing resets it afterwards,
        /// so the scan runs once per view model.
        /// </summary>
        private bool? _canChangeLocalCacheFolder;
        private bool _isPopupOpened;
        private bool _noParametersSource;
        /// <summary>
        /// Parameter category tree, built on the first read of Parameters once a provider is set.
        /// </summary>
        private IEnumerable<CategoryNodeVm> _paramRoot;
        /// <summary>
        /// Wires the five commands, each pairing a can-execute check with its action. Folder is not
        /// set here, so almost every other member throws if it is read before Folder is assigned.
        /// </summary>
        public FolderEditorViewModel()
        {
            BrowsePwCmd = new RelayCommand(BrowsePwCmdCanExecute, BrowsePwCmdExecute);
            BrowseLocalCmd = new RelayCommand(BrowseLocalCmdCanExecute, BrowseLocalCmdExecute);
            ResetCmd = new RelayCommand(ResetCmdCanExecute, ResetCmdExecute);
            BrowseBindingCmd = new RelayCommand(BrowseBindingCmdCanExecute, BrowseBindingCmdExecute);
            BrowseConnectCmd = new RelayCommand(BrowseConnectCmdCanExecute, BrowseConnectCmdExecute);
        }

        public RelayCommand BrowsePwCmd { get; set; }

        public RelayCommand BrowseConnectCmd { get; set; }

        public RelayCommand BrowseLocalCmd { get; set; }

        public RelayCommand ResetCmd { get; set; }

        public RelayCommand BrowseBindingCmd { get; set; }
        /// <summary>
        /// Mirrors PopulateWithBoundContent. When this is false, ApplyChangesToObject returns
        /// without loading any items.
        /// </summary>
        public bool BindFolderContent {
            get => Folder.PopulateWithBoundContent;
            set {
                if (Folder.PopulateWithBoundContent == value) return;
                Folder.PopulateWithBoundContent = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => BindFolderContent));
            }
        }
        /// <summary>
        /// False for Working folders, for children of a bound parent, while attachments of project
        /// items point into this folder (see CanChangeLocalCacheFolder), or when the folder already
        /// has items or subfolders.
        /// </summary>
        public bool CanChangeBinding => Folder.FolderRole != FolderRole.Working && 
                                
                                         (Folder.ParentFolder == null || ! Folder.ParentFolder.PopulateWithBoundContent) &&
                                        
                                         CanChangeLocalCacheFolder && !Folder.Items.Any() && !Folder.Folders.Any();
        
        /// <summary>
        /// Raised from the Name setter, so the OK button follows every name edit.
        /// </summary>
        public bool OkEnabled => !string.IsNullOrEmpty(Name);
        public string Name {
            get => Folder.Name;
            set {
                if (Folder.Name == value) return;
                Folder.Name = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Name));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => OkEnabled));
            }
        }
        public string NamingRule {
            get => Folder.NamingRule;
            set {
                if (Folder.NamingRule == value) return;
                Folder.NamingRule = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => NamingRule));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IncorrectNamingFormat));
            }
        }

        /// <summary>
        /// Only checks that the count of '$' characters is even. For example, "$Name$_$Rev" has
        /// three and is flagged, while "$Name$" has two and passes. A null rule counts as correct.
        /// </summary>
        public bool IncorrectNamingFormat {
            get {
                if (NamingRule == null) return false;
                // Make sure that placeholders are 'closed'
                return (NamingRule.Count(c => c == '$') % 2) != 0;
            }
        }

        /// <summary>
        /// Needs both the binding conditions and a non-empty ConnectProjectId on Project, so
        /// Project must be set before this is read.
        /// </summary>
        public bool CanChangeConnectBinding => CanChangeBinding && !string.IsNullOrEmpty(Project.ConnectProjectId);

        /// <summary>
        /// Opens the DMS folder picker at the folder already mapped, or else at the project
        /// document's folder. The id is passed by ref and replaced with the choice. On OK it stores
        /// a DMS reference, turns binding on, refreshes every derived flag, resolves the
        /// environment and may preselect a mapping.
        /// </summary>
        public void BrowsePwCmdExecute(object parameter)
        {
            using (new ScopesLogger()) {
                var id = IsPWMapped ? 
                    Folder.MappedRepositoryFolder.RepositoryId : 
                    ProjectDocument.Document.FolderOdmaId;

                if (Dms.Dms.Provider.UI.SelectFolder(LocalizedStrings.FolderEditorViewModel_BrowsePwCmdExecute_Select_folder_to_link, true, false, ref id, true) == DmsApi.DmsDialogResult.OK) {
                    // The name is taken from the DMS folder only when the user has not typed one,
                    // so a name entered by hand is kept.
                    if (string.IsNullOrEmpty(Folder.Name))
                        Name = Dms.Dms.Provider.Folder.GetName(id);

                    Folder.MappedRepositoryFolder = new RepositoryObjectRef {
                        Repository = new Repository { RepositoryType = RepositoryType.DMS },
                        RepositoryId = id,
                        RepositoryPath = Dms.Dms.Provider.Folder.GetMoniker(id),
                        OriginalName = Name
                    };
                    // Binding is switched on so that ApplyChangesToObject will later load the DMS
                    // folder's contents.
                    BindFolderContent = true;
                    // Clearing the cache before the notifications below makes
                    // RequiredMappingEnvironment look up the new folder when the view reads it
                    // again.
                    _requiredMappingEnv = null;

                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPWMapped));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsMapped));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsProjectShareMapped));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPwOrShareMapped));

                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MappedLocation));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MappedLocationUI));

                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Mappings));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => RequiredMappingEnvironment));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPWPublishFolder));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MappingTooltip));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPwOrSharePublishFolder));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => NeedsMappingWithEnvironment));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanSpecifyMapping));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanHaveNameTemplate));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CreateVersionLabel));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CreateVersionTooltip));

                    CreateVersionsOnPublish = true;
                    // Uses the environments of the active connection, whereas the Folder setter
                    // uses the connection that owns the folder.
                    var env = Dms.Dms.Provider.Environment.GetFolderEnvironment(id, Dms.Dms.Provider.ActiveConnection.Environments);
                    FolderEnvironment = env != null ?  env.Name : LocalizedStrings.FolderEditorViewModel_Folder__none_;
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => FolderEnvironment));
                    // Reset availability depends on IsMapped, which the view cannot observe, so
                    // the command is told to recheck.
                    ResetCmd.RaiseCanExecuteChanged();
                    // Runs only while the "none" sentinel is selected. It picks the first project
                    // mapping whose Target equals the required environment name. If no mapping
                    // matches, the selection stays at none.
                    if(CanSpecifyMapping) {
                        string requiredEnvironmet = RequiredMappingEnvironment;
                        if (Mapping == _noMappingSelected && (!string.IsNullOrEmpty(requiredEnvironmet) || Mapping.Target != requiredEnvironmet)) {
                            Mapping m = Project.Mappings.FirstOrDefault(m1 => m1.Type == MappingType.ProjMapping && m1.Target == requiredEnvironmet);
                            if(m != null) {
                                Mapping = m;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The three browse commands share the same gate, CanRemap.
        /// </summary>
        public bool BrowsePwCmdCanExecute(object parameter)
        {
            return CanRemap;
        }

        /// <summary>
        /// Refuses to run unless the Connect client reports a signed-in user, and shows an error
        /// box in that case. Unlike the DMS and local browsers, this always overwrites Name with
        /// the selected folder's name.
        /// </summary>
        public void BrowseConnectCmdExecute(object parameter)
        {
            using (new ScopesLogger()) {
                if (string.IsNullOrEmpty(ConnectClient.ConnectClient.Instance.CurrentUserName)) {
                    Ump.Provider.MsgBox(LocalizedStrings.FolderEditorViewModel_BrowseConnectCmdExecute_Connection_client_is_not_loged_in_, LocalizedStrings.Error, 
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                var browser = new ProjectShareBrowser {
                    ProjectShareVM = new ProjectShareVM(ProjectDocument) {Title = LocalizedStrings.FolderEditorViewModel_BrowseConnectCmdExecute_Select_Project_Share_Folder}
                };
                if (browser.ShowDialog() == true) {
                    // The browser's selection is used as a Project Share Folder. Its numeric Id is
                    // stored as a string in RepositoryId.
                    var selectedPsFolder = browser.SelectedItem as Folder;

                    Name = selectedPsFolder.Name;
                    Folder.MappedRepositoryFolder = new RepositoryObjectRef
                    {
                        Repository = new Repository { RepositoryType = RepositoryType.ProjectShare },
                        RepositoryId = selectedPsFolder.Id.ToString(),
                        RepositoryPath = selectedPsFolder.Path,
                        OriginalName = selectedPsFolder.Name
                    };

                    // A parent id is recorded only when the selected folder has a parent.
                    if (selectedPsFolder.Parent != null)
                        Folder.MappedRepositoryFolder.ParentRepositoryId = selectedPsFolder.Parent.IdString;

                    BindFolderContent = true;

                    CreateVersionsOnPublish = true;
                    FolderEnvironment = ""; // This parameter is not applicable to Project Share
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => FolderEnvironment));
                    _requiredMappingEnv = null;

                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPWMapped));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsMapped));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsProjectShareMapped));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPwOrShareMapped));

                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MappedLocation));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MappedLocationUI));

                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Mappings));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => RequiredMappingEnvironment));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPWPublishFolder));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MappingTooltip));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => NeedsMappingWithEnvironment));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanSpecifyMapping));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanHaveNameTemplate));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPwOrSharePublishFolder));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CreateVersionLabel));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CreateVersionTooltip));

                    ResetCmd.RaiseCanExecuteChanged();
                }
            }
        }

        public bool BrowseConnectCmdCanExecute(object parameter)
        {
            return CanRemap;
        }

        /// <summary>
        /// Starts the dialog at the current RepositoryId when the folder is mapped to anything
        /// other than the DMS, and otherwise at an empty path. Unlike the other two browse
        /// commands, this leaves BindFolderContent as it is.
        /// </summary>
        public void BrowseLocalCmdExecute(object parameter)
        {
            using (new ScopesLogger()) {
                var folderBrowserDlg = new FolderBrowserDialog {SelectedPath = IsMapped && !IsPWMapped ? Folder.MappedRepositoryFolder.RepositoryId : ""};

                if (folderBrowserDlg.ShowDialog() == DialogResult.OK) {

                    // The name comes from the last path segment, so "C:\Projects\Site A" gives
                    // "Site A". A drive root gives an empty name.
                    if(string.IsNullOrEmpty(Folder.Name))
                        Name =System.IO.Path.GetFileName(folderBrowserDlg.SelectedPath);

                    // Translate mapped drive path to UNC path
                    var uncPath = DmsExtenstions.GetNetworkPathFromMappedDrivePath(folderBrowserDlg.SelectedPath);

                    // The UNC form serves as both id and path, so the stored location does not
                    // depend on the user's drive letters.
                    Folder.MappedRepositoryFolder = new RepositoryObjectRef {
                                                                                Repository = new Repository {RepositoryType = RepositoryType.Local},
                                                                                RepositoryId = uncPath,
                                                                                RepositoryPath = uncPath,
                                                                                OriginalName = Name
                                                                            };
                    _requiredMappingEnv = null;

                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPWMapped));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsMapped));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsProjectShareMapped));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPwOrShareMapped));

                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MappedLocation));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MappedLocationUI));

                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Mappings));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => RequiredMappingEnvironment));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPWPublishFolder));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MappingTooltip));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => NeedsMappingWithEnvironment));
                    FolderEnvironment = "";
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => FolderEnvironment));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanSpecifyMapping));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanHaveNameTemplate));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPwOrSharePublishFolder));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CreateVersionLabel));
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CreateVersionTooltip));


                    // Versioning applies only to repository targets, so a local mapping turns it
                    // off.
                    CreateVersionsOnPublish = false;

                    ResetCmd.RaiseCanExecuteChanged();
                }
            }
        }

        public bool BrowseLocalCmdCanExecute(object parameter)
        {
            return CanRemap;
        }

        /// <summary>
        /// Clears the repository mapping, the binding flag, the environment and the local-folder
        /// binding, then refreshes everything derived from them.
        /// </summary>
        public void ResetCmdExecute(object parameter)
        {
            Folder.MappedRepositoryFolder = null;
            BindFolderContent = false;
            _requiredMappingEnv = null;

            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPWMapped));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsMapped));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsProjectShareMapped));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPwOrShareMapped));

            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MappedLocation));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MappedLocationUI));

            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Mappings));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => RequiredMappingEnvironment));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPWPublishFolder));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => NeedsMappingWithEnvironment));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MappingTooltip));
            FolderEnvironment = "";
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => FolderEnvironment));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanSpecifyMapping));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanHaveNameTemplate));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPwOrSharePublishFolder));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CreateVersionLabel));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CreateVersionTooltip));

            CreateVersionsOnPublish = false;

            // The local binding is cleared as well, and each of these setters raises
            // NeedsBindingSpecified.
            MappedLocalFolder = "";
            UsesMappedLocalFolder = false;

            ResetCmd.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Enabled only while there is a mapping to remove and the folder may still be remapped.
        /// </summary>
        public bool ResetCmdCanExecute(object parameter)
        {
            return IsMapped && CanRemap;
        }


        /// <summary>
        /// A folder can be remapped only while it is empty and its parent is not populated from
        /// bound content. For example, one item in the folder disables all three browse commands
        /// and reset.
        /// </summary>
        public bool CanRemap {
            get
            {
                return !Folder.Items.Any()
                       && !Folder.Folders.Any()
                       && (Folder.ParentFolder == null || !Folder.ParentFolder.PopulateWithBoundContent);
            }
        }
        // Mapping can be specified only for PW and PS, project folders and them only in some cases
        bool CanHaveMappingByRole => Role == FolderRole.Publish ||
                                     Role == FolderRole.Project ||
                                     Role == FolderRole.Content ||
                                     Role == FolderRole.Working;
        
        /// <summary>
        /// Working folders can always take a mapping, whatever they are mapped to. Any other role
        /// can take one only when the folder is DMS-mapped and the role is one of the four above.
        /// </summary>
        public bool CanSpecifyMapping => (IsPWMapped && CanHaveMappingByRole) || (Role == FolderRole.Working );

        /// <summary>
        /// Local mappings count as mapped but are neither DMS nor Project Share.
        /// </summary>
        public bool IsMapped => Folder.MappedRepositoryFolder != null;
        /// <summary>
        /// Derived only from MappedRepositoryFolder, which is why every command that replaces it
        /// re-raises this flag.
        /// </summary>
        public bool IsPWMapped => IsMapped && Folder.MappedRepositoryFolder.Repository.RepositoryType == RepositoryType.DMS;
        public bool IsProjectShareMapped => IsMapped && Folder.MappedRepositoryFolder.Repository.RepositoryType == RepositoryType.ProjectShare;

        public bool IsPwOrShareMapped => IsPWMapped || IsProjectShareMapped;

        /// <summary>
        /// Empty for local and unmapped folders, so the checkbox label shows no text.
        /// </summary>
        public string CreateVersionLabel {
            get {
                if (IsPWMapped)
                    return LocalizedStrings.Create_version_if_document_exist;
                if (IsProjectShareMapped)
                    return LocalizedStrings.FolderEditorViewModel_CreateVersionLabel_Create_new_file_if_exist;
                return "";
            }
        }
        
        /// <summary>
        /// Same three cases as the label: DMS, Project Share, or empty.
        /// </summary>
        public string CreateVersionTooltip {
            get {
                if (IsPWMapped)
                    return LocalizedStrings.If_checked_ver;
                if (IsProjectShareMapped)
                    return LocalizedStrings.FolderEditorViewModel_CreateVersionTooltip_If_option_is_checked_the_new_file_will_be_created_with_index_in_the_name_instead_of_overwriting_the_existing_file_;
                return "";
            }
        }
        


        /// <summary>
        /// Only ExternalContent folders offer a local binding. CanHaveBinding excludes Working and
        /// Attachments folders.
        /// </summary>
        public bool CanHaveLocalBinding => Folder.FolderRole==FolderRole.ExternalContent;
        public bool CanHaveBinding => Folder.FolderRole != FolderRole.Working && Folder.FolderRole != FolderRole.Attachments;

        /// <summary>
        /// Project Share locations are converted by GetProjectSharePath. All other locations are
        /// returned as Folder.LinkedPath.
        /// </summary>
        public string MappedLocation
        {
            get
            {
                if (IsProjectShareMapped)
                    return DmsExtenstions.GetProjectSharePath(Folder.LinkedPath);
                return Folder.LinkedPath;
            }
        }

        /// <summary>
        /// Shows the localized "none" text when there is no location.
        /// </summary>
        public string MappedLocationUI
        {
            get {
                var uiLoc = MappedLocation;
                if (string.IsNullOrEmpty(uiLoc))
                    return LocalizedStrings.FolderEditorViewModel_Folder__none_;
                return uiLoc;
            }
        }

        /// <summary>
        /// Every early exit returns the localized "none" text and caches it: unmapped, Working
        /// role, non-DMS mapping, no connection, failed login, or no environment found. The lookup
        /// uses Folder.GetFolder().OdmaId rather than the mapped repository id. Because the cached
        /// value is never null after the first read, only the commands that set the cache back to
        /// null cause a fresh lookup.
        /// </summary>
        public string RequiredMappingEnvironment
        {
            get {
                // Cache this value to avoid accessing ProjectWise server when property changes
                if (_requiredMappingEnv != null) return _requiredMappingEnv;
                _requiredMappingEnv = LocalizedStrings.FolderEditorViewModel_Folder__none_;

                if (!IsMapped) return _requiredMappingEnv;
                if (Folder.FolderRole == FolderRole.Working) return _requiredMappingEnv;
                if (Folder.MappedRepositoryFolder != null && Folder.MappedRepositoryFolder.Repository.RepositoryType != RepositoryType.DMS) return _requiredMappingEnv;
                    
                var conn = Dms.Dms.Provider.GetConnectionByFolder(Folder.GetFolder().OdmaId);
                if (conn == null) return _requiredMappingEnv;
                if (!conn.IsLoggedIn) conn.Login();
                if (!conn.IsLoggedIn) return _requiredMappingEnv;

                var env = Dms.Dms.Provider.Environment.GetFolderEnvironment(Folder.GetFolder().OdmaId, conn.Environments);
                if (env != null)
                    _requiredMappingEnv = env.Name;
                return _requiredMappingEnv;
            }
            private set {
                _requiredMappingEnv = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => RequiredMappingEnvironment));
            }
        }

        // Whether mapping with specific environment name is needed
        public bool NeedsMappingWithEnvironment => IsPWMapped && IsPWPublishFolder;

        /// <summary>
        /// A new list on every read, with the "none" sentinel first. Working folders list document
        /// mappings and every other role lists project mappings. The Role setter checks the current
        /// mapping against this list.
        /// </summary>
        public List<Mapping> Mappings {
            get
            {
                var res = new List<Mapping>{_noMappingSelected};
                if( Folder.FolderRole == FolderRole.Working) {
                    res.AddRange(Project.Mappings.Where(m => m.Type == MappingType.DocMapping));
                } else {
                    res.AddRange(Project.Mappings.Where(m => m.Type == MappingType.ProjMapping));
                }
                return res;
            }
        }

        /// <summary>
        /// True only for DMS-mapped folders in the Publish, Project or Content roles.
        /// NeedsMappingWithEnvironment and MappingTooltip build on it.
        /// </summary>
        public bool IsPWPublishFolder => IsPWMapped && (Role == FolderRole.Publish || Role == FolderRole.Project || Role == FolderRole.Content);
        /// <summary>
        /// Same role test as IsPWPublishFolder, but Project Share mappings count too.
        /// </summary>
        public bool IsPwOrSharePublishFolder => IsPwOrShareMapped && (Role == FolderRole.Publish || Role == FolderRole.Project || Role == FolderRole.Content);

        /// <summary>
        /// Uses the same condition as IsPwOrSharePublishFolder.
        /// </summary>
        public bool CanHaveNameTemplate => (IsPWMapped || IsProjectShareMapped) && (Role == FolderRole.Publish || Role == FolderRole.Project || Role == FolderRole.Content);
        /// <summary>
        /// Chooses among three tooltips: DMS publish folders first, then Working folders, then all
        /// others.
        /// </summary>
        public string MappingTooltip => IsPWPublishFolder
                                            ? LocalizedStrings.Mapping_to_be_used_for_mata_data_initialisation_in_documents_published_to_this_folder
                                            : Role == FolderRole.Working ? LocalizedStrings.WorkingFolderMappingTooltip : LocalizedStrings.LocationMappingTooltip;
        /// <summary>
        /// Notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public bool CreateVersionsOnPublish {
            get => Folder.CreateVersionsOnPublish;
            set {
                Folder.CreateVersionsOnPublish = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CreateVersionsOnPublish));
            }
        }

        /// <summary>
        /// Scans every project item, flattened, for an attachment whose project item's parent
        /// folder has this folder's Id. One such attachment makes this false, and that also blocks
        /// CanChangeBinding.
        /// </summary>
        public bool CanChangeLocalCacheFolder {
            get {
                if (_canChangeLocalCacheFolder == null)
                    _canChangeLocalCacheFolder = !Project.ItemsFlat.Any(itm => itm.Attachments != null && itm.Attachments.Any(at => at.ProjectItem != null && at.ProjectItem.ParentFolder.Id == _folder.Id));
                return _canChangeLocalCacheFolder.Value;
            }
        }

        /// <summary>
        /// After the role is written, a mapping that is no longer offered is cleared. For example,
        /// a project mapping disappears when the role becomes Working, since Working lists only
        /// document mappings. The role is written first because Mappings reads it.
        /// </summary>
        public FolderRole Role {
            get => Folder.FolderRole;
            set {
                Folder.FolderRole = value;

                // User may decide that this mapped folder is no longer source of environments, so reset it
                if (_noMappingSelected != Mapping && !Mappings.Contains(Folder.AttributeMapping))
                    Mapping = _noMappingSelected;

                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Mappings));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanSpecifyMapping));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => RequiredMappingEnvironment));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPWPublishFolder));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => NeedsMappingWithEnvironment));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanHaveLocalBinding));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanHaveBinding));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => NeedsBindingSpecified));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanChangeRole));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MappingTooltip));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanHaveNameTemplate));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPwOrSharePublishFolder));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanChangeBinding));
            }
        }

        /// <summary>
        /// Translates between the sentinel used by the view and the null stored on the folder.
        /// </summary>
        public Mapping Mapping {
            get => Folder.AttributeMapping ?? _noMappingSelected;
            set {
                Folder.AttributeMapping = _noMappingSelected == value ? null : value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Mapping));
            }

        }

        /// <summary>
        /// Offers every FolderRole value, in declaration order.
        /// </summary>
        public List<FolderRole> Roles => System.Enum.GetValues(typeof(FolderRole)).Cast<FolderRole>().ToList();

        /// <summary>
        /// Does nothing unless binding is on and the folder is mapped. DMS folders need a
        /// connection and a successful login; otherwise nothing is loaded and no error is reported.
        /// Project Share and local folders are populated without any connection check.
        /// </summary>
        public void ApplyChangesToObject()
        {
            if (!BindFolderContent)
                return;

            if (!IsMapped)
                return;

            if (IsPWMapped) {
                var conn = Dms.Dms.Provider.GetConnectionByFolder(Folder.MappedRepositoryFolder.RepositoryId);
                if (conn != null) {
                    if (!conn.IsLoggedIn) conn.Login();
                    if (conn.IsLoggedIn) {
                        Project.PopulateDmsItems(Folder);
                        // Marks the mapped reference as a metadata source when the DMS reports
                        // that the folder is a project.
                        Folder.MappedRepositoryFolder.MetaDataSource = Dms.Dms.Provider.Folder.IsProject(Folder.MappedRepositoryFolder.RepositoryId);
                    }
                }
            } else if (IsProjectShareMapped) {
                Project.PopulateProjectShareItems(Folder);
            } else {
                Project.PopulateLocalItems(Folder);
            }
        }
        /// <summary>
        /// Also re-raises NeedsBindingSpecified, which depends on this path.
        /// </summary>
        public string MappedLocalFolder {
            get => Folder.MappedLocalFolder;
            set {
                Folder.MappedLocalFolder = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MappedLocalFolder));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => NeedsBindingSpecified));
            }
        }

        /// <summary>
        /// Also re-raises NeedsBindingSpecified, which depends on this flag.
        /// </summary>
        public bool UsesMappedLocalFolder {
            get => Folder.UsesMappedLocalFolder;
            set {
                Folder.UsesMappedLocalFolder = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => UsesMappedLocalFolder));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => NeedsBindingSpecified));
            }
        }

        /// <summary>
        /// Starts the dialog at the current local binding. On OK it stores the chosen path and
        /// switches the binding on.
        /// </summary>
        public void BrowseBindingCmdExecute(object parameter) {
            var folderBrowserDlg = new FolderBrowserDialog { SelectedPath = MappedLocalFolder };

            if (folderBrowserDlg.ShowDialog() == DialogResult.OK) {
                MappedLocalFolder = folderBrowserDlg.SelectedPath;
                UsesMappedLocalFolder = true;
                ResetCmd.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Always enabled: choosing a local binding depends neither on the mapping nor on the
        /// folder's contents.
        /// </summary>
        public bool BrowseBindingCmdCanExecute(object parameter) {
            return true;
        }

        /// <summary>
        /// A plain property with no notification, which is why every command that sets it raises
        /// the change itself.
        /// </summary>
        public string FolderEnvironment { get; set; }

        /// <summary>
        /// A Temporary folder inside a Temporary parent can always change its role. Any other
        /// folder can change it only while it has no subfolders and no items.
        /// </summary>
        public bool CanChangeRole
        {
            get
            {
                // Allow API modifications
                if ( Folder.ParentFolder != null && Folder.ParentFolder.FolderRole == FolderRole.Temporary && Folder.FolderRole == FolderRole.Temporary)
                    return true;
                return !Folder.Folders.Any() && !Folder.Items.Any();
            }
        }

        /// <summary>
        /// True for an ExternalContent folder until both the flag is set and the path is non-empty.
        /// For example, the flag set with a path of "" still gives true.
        /// </summary>
        public bool NeedsBindingSpecified => Role == FolderRole.ExternalContent && (!UsesMappedLocalFolder || string.IsNullOrEmpty(MappedLocalFolder));

        /// <summary>
        /// Raises a notification only when the value actually changes.
        /// </summary>
        public bool IsPopupOpened {
            get => _isPopupOpened;
            set {
                if (_isPopupOpened == value) return;
                _isPopupOpened = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPopupOpened));
            }
        }

        public bool NoParametersSource {
            get => _noParametersSource;
            set {
                if (_noParametersSource == value) return;
                _noParametersSource = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => NoParametersSource));
            }
        }
        /// <summary>
        /// With no provider this returns null and sets NoParametersSource on every read. Otherwise
        /// the tree is built once from the provider's categories, and NoParametersSource is true
        /// when that tree is empty. A provider assigned after the first build is not picked up.
        /// </summary>
        public IEnumerable<CategoryNodeVm> Parameters {
            get {
                if (ParameterProvider == null) {
                    NoParametersSource = true;
                    return null;
                }
                if (_paramRoot != null) return _paramRoot;
                _paramRoot = 
                    ParameterProvider.Categories.Select(c => new CategoryNodeVm(null, c)).ToList();
                NoParametersSource = !_paramRoot.Any();
                return _paramRoot;
            }
        }
    }
}
