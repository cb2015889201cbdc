/*
 * Drives a project browser: it opens, creates, closes, reloads and downloads project files held in
 * a document management repository or a Connect project share, and shows the open project as four
 * tree views. Project state lives in the injected ProjectDocumentManager; whenever that manager
 * reports a change, or a command finishes, RaiseProjectChanged drops the cached root nodes and
 * selections so that the next read of a root property rebuilds its tree from the current project.
 * Commands are RelayCommand instances whose availability is refreshed by explicit
 * RaiseCanExecuteChanged calls. A capped notification list, a settings panel toggle and a
 * tab-enable flag tied to the busy state complete the view state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Bentley.Connect.Client.API.V1.Interface;
using DmsApi;
using PwdiProject;
using PwdiProjectPresentation.ConnectClient;
using PwdiProjectPresentation.Editors;
using PwdiProjectPresentation.FeatureTracking;
using PwdiProjectPresentation.Messages;
using PwdiProjectPresentation.NodeViewModels;
using PwdiProjectPresentation.Parameters;
using PwdiProjectPresentation.Utils;
using PwdiProjectPresentationDms;
using PwdiProjectPresentationDocument;

namespace PwdiProjectPresentation.ProjectPresentation
{
    /// <summary>
    /// Acts as the IProjectHolder handed to every tree node it creates, so nodes reach the browser,
    /// its document manager and its parameter provider through this instance.
    /// </summary>
    public class ProjectBrowserViewModel : PropertyObservable, IProjectHolder
    {
        //==============================================================================
        #region Data

        private ProjectDocumentManager _pdm;
        /// <summary>
        /// Set once in the constructor and only exposed through ParameterProvider.
        /// </summary>
        private readonly IParameterProvider _paramProvider;
        /// <summary>
        /// Tree node currently selected in the project tree; DeleteCmd availability is derived from
        /// its context menu, so each change re-raises that command's CanExecute.
        /// </summary>
        private BaseTreeNodeWithCommandsVm _selectedProjectNode;
        private NamedObject _selectedProjectItem;
        /// <summary>
        /// Lazily built one-element list holding the project tree root; null means it must be
        /// rebuilt on the next ProjectRoot read, or that no project is open.
        /// </summary>
        private List<ProjectNodeViewModel> _nodes;

        private NamedObject _selectedAreaItem;
        /// <summary>
        /// Cache for AreaRoot, built and cleared by the same rules as _nodes.
        /// </summary>
        private List<ProjectAreasNodeViewModel> _areaNodes;

        private NamedObject _selectedComponentItem;
        /// <summary>
        /// Cache for ComponentRoot, built and cleared by the same rules as _nodes.
        /// </summary>
        private List<ProjectComponentsNodeViewModel> _componentNodes;

        private NamedObject _selectedPersonItem;
        /// <summary>
        /// Cache for PersonRoot, built and cleared by the same rules as _nodes.
        /// </summary>
        private List<ProjectPersonNodeViewModel> _personNodes;

        private bool _isPopupOpened;
        /// <summary>
        /// Backing field for CommandIsInProgress; IsEnabled and TabsEnabled are both computed from
        /// it.
        /// </summary>
        private bool _commandtIsInProgress;
        /// <summary>
        /// Starts true so tabs are usable until the settings panel is shown.
        /// </summary>
        private bool _tabsEnabled = true;
        private int _selectedTabIndex;

        #endregion

        //==============================================================================
        #region CTOR and DTOR

        static nint _mainWindow = IntPtr.Zero;

        /// <summary>
        /// Commands are created before subscribing to the manager's PropertyChanged, because the
        /// handler calls RaiseProjectChanged, which raises CanExecuteChanged on several of them.
        /// </summary>
        public ProjectBrowserViewModel(ProjectDocumentManager pdm, IParameterProvider paramProvider, nint mainWindow)
        {
            OpenCmd = new RelayCommand(OpenCmdCanExecute, OpenCmdExecute);
            CloseCmd = new RelayCommand(CloseCmdCanExecute, CloseCmdExecute);
            NewCmd = new RelayCommand(NewCmdCanExecute, NewCmdExecute);
            ReloadCmd = new RelayCommand(ReloadCmdCanExecute, ReloadCmdExecute);
            DeleteCmd = new RelayCommand(DeleteCmdCanExecute, DeleteCmdExecute);
            DownloadAllCmd = new RelayCommand(DownloadAllCmdCanExecute, DownloadAllCmdExecute);
            ClearIssuesCmd = new RelayCommand(ClearIssuesCmdCanExecute, ClearIssuesCmdExecute);
            SettingsCmd = new RelayCommand(SettingsCmdCanExecute, SettingsCmdExecute);

            // Guarantees the recent-projects setting is a collection before the recent list reads
            // it, so a first run with no saved setting starts with an empty list.
            if (Properties.Settings.Default.RecentProjects == null)
            {
                Properties.Settings.Default.RecentProjects = new StringCollection();
            }
            // The lambda reads the setting on each call rather than capturing the collection, so
            // the recent list follows whatever collection the setting holds later.
            RecentListViewModel = new RecentListViewModel(
                this, () => Properties.Settings.Default.RecentProjects);

            _pdm = pdm;
            // Any property change on the manager is treated as a project change and clears all
            // cached trees and selections.
            _pdm.PropertyChanged += (s,e) => RaiseProjectChanged();
            Notifications = new ObservableCollection<NotifyItem>();
            // Registers this instance in a static slot on UserMessageProvider; when several
            // browsers are constructed, the last one is the one registered.
            UserMessageProvider.Browser = this;

            _paramProvider = paramProvider;

            SettingsViewModel = new SettingsViewModel();
            SettingsViewModel.PropertyChanged += HandleSettingsViewModelPropertyChanged;
            // Stores the handle in a static field, so it is shared by every instance and read by
            // the static MainWindow getter.
            MainWindow = mainWindow;
        }

        #endregion

        //==============================================================================
        #region Public Methods

        public bool TabsEnabled
        {
            // Tabs are usable only when no command is running and the settings panel has not
            // disabled them; both conditions must hold.
            get => IsEnabled && _tabsEnabled;
            set
            {
                if (_tabsEnabled == value) return;
                _tabsEnabled = value;
                // Raised only on a real change; CommandIsInProgress raises this name separately
                // because the getter also depends on the busy flag.
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => TabsEnabled));
            }
        }

        public static nint MainWindow
        {
            // A zero handle means none was supplied, so the process main window handle is used
            // instead; any non-zero value passed to a constructor takes precedence.
            get => _mainWindow != IntPtr.Zero ? _mainWindow : Process.GetCurrentProcess().MainWindowHandle;
            private set => _mainWindow = value;
        }

        /// <summary>
        /// Has no change notification of its own; HandleSettingsViewModelPropertyChanged raises it
        /// after copying the value from SettingsViewModel.
        /// </summary>
        public bool SettingsShown { get; set; }

        public RecentListViewModel RecentListViewModel { get; set; }
        public SettingsViewModel SettingsViewModel { get; set; }

        public bool ProjectCanBeHostedOnShare { get; set; }

        /// <summary>
        /// Null while no project is open, which makes the four root properties return null and
        /// disables Close, Reload and DownloadAll.
        /// </summary>
        public ProjectDocument ProjectDocument => _pdm.CurrentProject;

        /// <summary>
        /// Notify that the data has changed
        /// </summary>
        public void RaiseProjectChanged()
        {
            // Clearing the caches makes the next read of each root property build fresh node view
            // models from the current project; without this the trees would keep showing the
            // previous project.
            _nodes = null;
            _areaNodes = null;
            _componentNodes = null;
            _personNodes = null;

            // Selections are cleared with the fields directly, so no change notification is raised
            // for them here.
            _selectedAreaItem = null;
            _selectedComponentItem = null;
            _selectedPersonItem = null;
            _selectedProjectItem = null;
            _selectedProjectNode = null;

            // The root property notifications make bound trees re-read their roots, which rebuilds
            // them lazily.
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ProjectDocument));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ProjectRoot));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => AreaRoot));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ComponentRoot));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => PersonRoot));

            // These commands depend on whether a project is open or on the selected node, so their
            // availability is refreshed after every project change.
            CloseCmd.RaiseCanExecuteChanged();
            ReloadCmd.RaiseCanExecuteChanged();
            DownloadAllCmd.RaiseCanExecuteChanged();
            DeleteCmd.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Replaces any selected item whose Id matches obj with obj itself, so views show the
        /// updated instance. Each selection slot is set to null and then restored, so listeners see
        /// a cleared value followed by the restored one. Example: SelectedAreaItem with Id 7 and
        /// obj with Id 7 leaves obj in SelectedAreaItem, while a SelectedPersonItem with Id 3 is
        /// restored unchanged. A null obj restores every slot as it was.
        /// </summary>
        public void RaiseCurrentObjectUpdated(NamedObject obj)
        {
            var selectedObject = SelectedProjectItem;
            SelectedProjectItem = null;
            if (selectedObject != null && obj != null && obj.Id == selectedObject.Id)
                selectedObject = obj;
            SelectedProjectItem = selectedObject;
            selectedObject = SelectedAreaItem;   
            SelectedAreaItem = null;
            if (selectedObject != null && obj != null && obj.Id == selectedObject.Id)
                selectedObject = obj;
            SelectedAreaItem = selectedObject;
            selectedObject = SelectedComponentItem;
            SelectedComponentItem = null;
            if (selectedObject != null && obj != null && obj.Id == selectedObject.Id)
                selectedObject = obj;
            SelectedComponentItem = selectedObject;
            selectedObject = SelectedPersonItem;
            SelectedPersonItem = null;
            if (selectedObject != null && obj != null && obj.Id == selectedObject.Id)
                selectedObject = obj;
            SelectedPersonItem = selectedObject;

            // Only DeleteCmd is refreshed, since its availability is the one tied to the current
            // selection.
            DeleteCmd.RaiseCanExecuteChanged();

        }

        /// <summary>
        /// Has no equality check, so assigning the same node still notifies and refreshes
        /// DeleteCmd.
        /// </summary>
        public BaseTreeNodeWithCommandsVm SelectedProjectNode
        {
            set
            {
                _selectedProjectNode = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => SelectedProjectNode));
                DeleteCmd.RaiseCanExecuteChanged();
            }
            get => _selectedProjectNode;
        }

        /// <summary>
        /// Always raises a change notification, even for the same value; RaiseCurrentObjectUpdated
        /// relies on this setter when it clears and restores the selection.
        /// </summary>
        public NamedObject SelectedProjectItem
        {
            set
            {
                _selectedProjectItem = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => SelectedProjectItem));
            }
            get => _selectedProjectItem;
        }

        /// <summary>
        /// Get the root node for data representation
        /// </summary>
        public List<ProjectNodeViewModel> ProjectRoot
        {
            get
            {
                // Built at most once per project change; with no open project nothing is built and
                // null is returned.
                if (_nodes == null && ProjectDocument != null)
                {
                    // The root node has no parent and starts expanded, so the first level of the
                    // project is visible right away.
                    _nodes = new List<ProjectNodeViewModel>
                    {
                        new ProjectNodeViewModel(null, ProjectDocument.Project, this) { IsExpanded = true }
                    };
                }
                return _nodes;
            }
        }
        public NamedObject SelectedAreaItem
        {
            set
            {
                _selectedAreaItem = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => SelectedAreaItem));
            }
            get => _selectedAreaItem;
        }

        /// <summary>
        /// Get the root node for data representation
        /// </summary>
        public List<ProjectAreasNodeViewModel> AreaRoot
        {
            get
            {
                // Same lazy rule as ProjectRoot: built on first read after a project change, null
                // while no project is open.
                if (_areaNodes == null && ProjectDocument != null)
                {
                    _areaNodes = new List<ProjectAreasNodeViewModel>
                    {
                        new ProjectAreasNodeViewModel(null, ProjectDocument.Project, this) { IsExpanded = true }
                    };
                }
                return _areaNodes;
            }
        }

        public NamedObject SelectedComponentItem
        {
            set
            {
                _selectedComponentItem = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => SelectedComponentItem));
            }
            get => _selectedComponentItem;
        }

        /// <summary>
        /// Get the root node for data representation
        /// </summary>
        public List<ProjectComponentsNodeViewModel> ComponentRoot
        {
            get
            {
                // Same lazy rule as ProjectRoot: built on first read after a project change, null
                // while no project is open.
                if (_componentNodes == null && ProjectDocument != null)
                {
                    _componentNodes = new List<ProjectComponentsNodeViewModel>
                    {
                        new ProjectComponentsNodeViewModel(null, ProjectDocument.Project, this) { IsExpanded = true }
                    };
                }
                return _componentNodes;
            }
        }

        public NamedObject SelectedPersonItem
        {
            set
            {
                _selectedPersonItem = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => SelectedPersonItem));
            }
            get => _selectedPersonItem;
        }

        /// <summary>
        /// Get the root node for data representation
        /// </summary>
        public List<ProjectPersonNodeViewModel> PersonRoot
        {
            get
            {
                // Same lazy rule as ProjectRoot: built on first read after a project change, null
                // while no project is open.
                if (_personNodes == null && ProjectDocument != null)
                {
                    _personNodes = new List<ProjectPersonNodeViewModel>
                    {
                        new ProjectPersonNodeViewModel(null, ProjectDocument.Project, this) { IsExpanded = true }
                    };
                }
                return _personNodes;
            }
        }

        public bool IsPopupOpened
        {
            get => _isPopupOpened;
            set
            {
                // Raised only on a real change, so bound popups are not notified when the value is
                // set again unchanged.
                if (_isPopupOpened == value) return;
                _isPopupOpened = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsPopupOpened));
            }
        }

        public bool CommandIsInProgress
        {
            get => _commandtIsInProgress;
            set
            {
                // A change here also changes IsEnabled and TabsEnabled, so all three names are
                // raised together.
                if (_commandtIsInProgress == value) return;
                _commandtIsInProgress = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CommandIsInProgress));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsEnabled));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => TabsEnabled));
            }
        }

        /// <summary>
        /// Computed from the busy flag; it has no setter and is notified through the
        /// CommandIsInProgress setter.
        /// </summary>
        public bool IsEnabled => !_commandtIsInProgress;

        #endregion

        //==============================================================================
        #region Commands

        public RelayCommand OpenCmd { get; set; }
        public RelayCommand CloseCmd { get; set; }
        public RelayCommand NewCmd { get; set; }
        public RelayCommand ReloadCmd { get; set; }
        public RelayCommand DeleteCmd { get; set; }
        public RelayCommand DownloadAllCmd { get; set; }
        public RelayCommand ClearIssuesCmd { get; set; }
        public RelayCommand SettingsCmd { set; get; }

        /// <summary>
        /// Project data manager provided for commands implementation
        /// </summary>
        public ProjectDocumentManager ProjectDocManager
        {
            // The private setter lets the manager be swapped only from inside this class; every
            // read goes through _pdm.
            get => _pdm;
            private set => _pdm = value;
        }

        // IProjectHolder implementation
        ProjectBrowserViewModel IProjectHolder.ProjectBrowserViewModel => this;
        /// <summary>
        /// Read-only access to the provider given to the constructor.
        /// </summary>
        public IParameterProvider ParameterProvider => _paramProvider;

        /// <summary>
        /// Switches to tab index 0, then finds the node for pi in the project tree, selects it and
        /// expands its ancestors so it is visible. Does nothing beyond the tab switch when no node
        /// matches.
        /// </summary>
        public void Navigate(IWithParentFolder pi)
        {
            SelectedTabIndex = 0;
            var node = GetNodeVm(pi);
            if (node != null)
            {
                node.IsSelected = true;
                node.ExpandParents();
            }
        }

        /// <summary>
        /// Resolves pi to its node by walking its PresentationPath from the project root, matching
        /// each level's children by Id. Example: a path of folders A then B visits root, then the
        /// child whose Id equals A's, then B's, and finally returns the child whose Id equals pi's.
        /// Returns null when pi is not a NamedObject or any level has no match.
        /// </summary>
        public BaseTreeNodeVm GetNodeVm(IWithParentFolder pi)
        {
            var obj = pi as NamedObject;
            if (obj == null) return null;
            var path = pi.PresentationPath;
            BaseTreeNodeVm currentNode = ProjectRoot.First();
            // ReSharper disable PossibleNullReferenceException
            foreach (var folder in path)
            {
                // Children are matched by Id, not by reference, so a folder object reloaded from
                // the project still finds its node.
                var nextCurrentNode = currentNode.Children.FirstOrDefault(c => c.Object.Id == folder.Id);
                if (nextCurrentNode == null) return null;
                currentNode = nextCurrentNode;
            }
            return currentNode.Children.FirstOrDefault(c => c.Object.Id == obj.Id);
            // ReSharper restore PossibleNullReferenceException
        }

        public void Update(IWithParentFolder pi)
        {
            // Does nothing when the node cannot be found, such as when its branch has not been
            // located by GetNodeVm.
            GetNodeVm(pi)?.InvalidateChildren();
        }

        public void UpdateCommandsAvailability()
        {
            // Without an open project the roots are null, so the refresh is skipped.
            if (ProjectDocument != null)
            {
                // Each of the four trees is refreshed from its single root node.
                ProjectRoot.First().UpdateCommandsAvailability();
                AreaRoot.First().UpdateCommandsAvailability();
                ComponentRoot.First().UpdateCommandsAvailability();
                PersonRoot.First().UpdateCommandsAvailability();
            }
        }

        #endregion

        //==============================================================================
        #region Command Execute

        public void OpenCmdExecute(object parameter)
        {
            // Both scopes are disposed on every exit path, including an early return or an
            // exception inside the block.
            using (new InCommandState(this))
            using (new ScopesLogger())
            {
                // The chosen source decides the picker: a repository document dialog or a Connect
                // project chooser; any other result opens nothing.
                var source = SelectSource.SelectSourceDlg(this);
                if (source == SourceType.ProjectWise)
                {
                    // Single selection of project files only, in read-only mode, without local
                    // files. The filter string formats to "*.PwdiProj |*.PwdiProj||". The dialog
                    // starts in the last used project folder when the manager remembers one.
                    var pwDialog = new DmsApi.Dialogs.SelectDocumentDialog(Dms.Provider)
                    {
                        MultipleSelection = false,
                        AllowLocal = false,
                        AllowDSSwitch = true,
                        Filter = string.Format("*{0} |*{0}||", ".PwdiProj"),
                        ReadOnly = true,
                        Folder = _pdm.LastUsedProjectFolderOdmaId == null? null : new Folder(_pdm.LastUsedProjectFolderOdmaId, Dms.Provider)
                    };

                    // Only a confirmed dialog opens a project, using the first selected document
                    // id.
                    if (pwDialog.ShowDialog() == DmsDialogResult.OK)
                        OpenProject(pwDialog.SelectedOdmaids.First());
                }
                if (source == SourceType.Connect)
                {
                    var selectProjectId = "";
                    var projectName = "";
                    // The chooser fills both the project id and its name through ref parameters;
                    // only the id is passed to OpenProject.
                    if (ConnectClient.ConnectClient.Instance.ChooseProject(LocalizedStrings.ProjectBrowserViewModel_OpenCmdExecute_Select_Project, 0, ref selectProjectId, ref projectName))
                        OpenProject(selectProjectId);
                }
            }
        }

        /// <summary>
        /// Opens a project by repository document id or share identifier. The id format decides
        /// which feature is tracked: repository ids record the id itself, anything else records a
        /// share load.
        /// </summary>
        public void OpenProject(string odmaid)
        {
            if (OdmaidExctenstions.IsOdmaid(odmaid))
                ProjectDocManager.TrackFeature(FeatureTrackingIds.LoadProjectPW, odmaid);
            else
                ProjectDocManager.TrackFeature(FeatureTrackingIds.LoadProjectShare);

            // The trees are rebuilt only when the manager reports a successful open; on failure
            // the current view is left untouched.
            if (_pdm.OpenProject(odmaid, RecentListViewModel, false))
                RaiseProjectChanged();
        }

        public bool OpenCmdCanExecute(object parameter)
        {
            // Opening is always available, even with a project already open.
            return true;
        }

        public void CloseCmdExecute(object parameter)
        {
            using (new InCommandState(this))
            using (new ScopesLogger())
            {
                // Guards against a close request when nothing is open, so the manager is not asked
                // to close nothing and no refresh happens.
                if (_pdm.CurrentProject != null)
                {
                    _pdm.CloseCurrentProject();
                    RaiseProjectChanged();
                }
            }
        }

        public bool CloseCmdCanExecute(object parameter)
        {
            return ProjectDocument != null;
        }

        /// <summary>
        /// Returns the project's first folder with the given role, or creates, adds and returns a
        /// new one with that name. The match is by role only: a second call for the same role
        /// returns the existing folder and the name is ignored, so each call adds at most one
        /// folder.
        /// </summary>
        public ProjectFolder CreateIfNotExist(Project project, FolderRole role, string name)
        {
            var fldr = project.Folders.FirstOrDefault(f => f.FolderRole == role);
            if (fldr != null)
                return fldr;
            fldr = new ProjectFolder { Name = name, FolderRole = role, Project = project };
            project.Add(fldr);
            return fldr;
        }

        public void NewCmdExecute(object parameter)
        {
            using (new InCommandState(this))
            using (new ScopesLogger())
            {
                // Project source selection
                var source = SelectSource.SelectSourceDlg(this);
                // A null source means the selection was cancelled, so nothing is created.
                if (source == null)
                    return;
                var vm = new CreateProjectVm();
                if (source == SourceType.ProjectWise)
                {
                    // The target location is chosen before the creation dialog; if the user picks
                    // nothing the command ends without creating anything.
                    vm.BrowseProjectFolderCmdExecute(null);
                    if (vm.ProjectFolder == null)
                        return;
                }
                if (source == SourceType.Connect)
                {
                    vm.BrowseConnectProjectCmdExecute(null);
                    if (vm.ConnectProjectDocument == null)
                        return;
                }

                // The dialog is owned by the main window handle, which may be the process main
                // window when none was supplied.
                var dlg = new CreateProjectWindow(MainWindow) {CreateProjectVm = vm};
                try
                {
                    // A cancelled or closed dialog returns without side effects, since nothing has
                    // been created in a repository yet.
                    if (dlg.ShowDialog() != true)
                        return;
                }
                catch (Exception e)
                {
                    Dms.Provider.WriteError("The exception on attepm to show the project creation dialog:" + e.Message);
                    Ump.Provider.MsgBox(LocalizedStrings.Failed_to_create_the_project, LocalizedStrings.ProjectBrowserViewModel_NewCmdExecute_Project_Creation, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                var cpvm = dlg.CreateProjectVm;
                // Creation parameters
                var filename = cpvm.ProjectFilename;
                // An empty description falls back to the project name so the created document
                // always has one.
                if (string.IsNullOrEmpty(cpvm.Description))
                    cpvm.Description = cpvm.ProjectName;
                string projectDocId = null;
                string projectMoniker = "";
                if (source == SourceType.ProjectWise)
                {
                    // The repository document is created first; filename is passed by ref and may
                    // be updated by the call. Its id is then used for tracking, for cleanup on
                    // later failures and for the final open.
                    projectDocId = Dms.Provider.Document.Create(cpvm.ProjectFolder, cpvm.ProjectName, ref filename,
                        cpvm.Description);
                    if (string.IsNullOrEmpty(projectDocId))
                    {
                        Ump.Provider.MsgBox(LocalizedStrings.Failed_to_create_the_project, LocalizedStrings.ProjectBrowserViewModel_NewCmdExecute_Project_Creation, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                    // The local file name of the new document becomes the path the project file is
                    // written to.
                    projectMoniker = Dms.Provider.DocumentInfo.GetFileName(projectDocId);
                }
                if (source == SourceType.Connect)
                {
                    try
                    {
                        // For a Connect share the local file path and the id come from the
                        // document chosen earlier; errors while reading them are logged and
                        // reported, and creation stops.
                        projectMoniker = dlg.CreateProjectVm.ConnectProjectDocument.ApplicationFilePath;
                        projectDocId = dlg.CreateProjectVm.ConnectProjectDocument.ID;
                    }
                    catch (Exception ex)
                    {
                        Dms.Provider.WriteError("The exception on attepm to access project information:" + ex.Message);
                        Ump.Provider.MsgBox(LocalizedStrings.Failed_to_create_the_project, LocalizedStrings.ProjectBrowserViewModel_NewCmdExecute_Project_Creation, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
                if (OdmaidExctenstions.IsOdmaid(projectDocId))
                    ProjectDocManager.TrackFeature(FeatureTrackingIds.CreateProjectPW, projectDocId);
                else 
                    ProjectDocManager.TrackFeature(FeatureTrackingIds.CreateProjectShare);

                Project project;
                // With a template, its project is saved to the new file and loaded back, so the
                // new project starts with all of the template's folders and items.
                if (cpvm.Template != null)
                {
                    cpvm.Template.Project.SaveAs(projectMoniker);
                    project = new Project(projectMoniker);
                    project.Load();
                    if (cpvm.CreateCopyOfStandardsFolder)
                    {
                        // replace all the existing standards folders in the proejct with
                        // a copy from the same datasource as a project
                        var stdFolders =
                            project.Folders.Where(
                                f =>
                                    f.FolderRole == FolderRole.Standards && f.IsPwMapped &&
                                    OdmaidExctenstions.GetDatasource(f.MappedRepositoryFolder.RepositoryId) ==
                                    OdmaidExctenstions.GetDatasource(projectDocId)).ToList();
                        foreach (var stdFldr in stdFolders)
                        {
                            string copiedFolderId;
                            try
                            {
                                // Copies the standards folder into the chosen project folder. An
                                // empty id or any exception stops creation, and a repository
                                // project document created above is deleted so no half-built
                                // project remains.
                                copiedFolderId = Dms.Provider.Folder.CopyFolder(stdFldr.MappedRepositoryFolder.RepositoryId, cpvm.ProjectFolder.OdmaId);
                                if (string.IsNullOrEmpty(copiedFolderId))
                                {
                                    Ump.Provider.MsgBox(LocalizedStrings.ProjectBrowserViewModel_NewCmdExecute_Cannot_create_copy_of_standards_folder, LocalizedStrings.ProjectBrowserViewModel_NewCmdExecute_Project_Creation, MessageBoxButton.OK, MessageBoxImage.Hand);
                                    if (OdmaidExctenstions.IsOdmaid(projectDocId))
                                        Dms.Provider.Document.Delete(projectDocId);
                                    return;
                                }
                            }
                            catch
                            {
                                Ump.Provider.MsgBox(LocalizedStrings.ProjectBrowserViewModel_NewCmdExecute_Cannot_create_copy_of_standards_folder, LocalizedStrings.ProjectBrowserViewModel_NewCmdExecute_Project_Creation, MessageBoxButton.OK, MessageBoxImage.Hand);
                                if (OdmaidExctenstions.IsOdmaid(projectDocId))
                                    Dms.Provider.Document.Delete(projectDocId);
                                return;
                            }
                            // A connected project link on the source folder is carried over to the
                            // copy; an empty Guid means the source has none.
                            var pcurGuid = Dms.Provider.Folder.GetConnectedProject(stdFldr.MappedRepositoryFolder.RepositoryId);
                            if (pcurGuid != Guid.Empty)
                                Dms.Provider.Folder.SetConnectedProject(copiedFolderId, pcurGuid);
                            var origPath = stdFldr.MappedRepositoryFolder.RepositoryPath;
                            var newPath = Dms.Provider.Folder.GetMoniker(copiedFolderId);
                            // The folder's mapping is pointed at the copy, and its old path is
                            // kept to rebase the mapped subfolders and documents below it.
                            stdFldr.MappedRepositoryFolder.RepositoryId = copiedFolderId;
                            stdFldr.MappedRepositoryFolder.RepositoryPath = newPath;
                            var subFolders = new List<ProjectFolder>();
                            var subItems = new List<ProjectItem>();
                            stdFldr.CollectChildren(subFolders, subItems);
                            // replace ids
                            foreach (var folder in subFolders.Where(f => f.IsPwMapped))
                            {
                                // Rebases each child path by text replacement of the old folder
                                // path with the new one. Example: with origPath "\\ds\Std" and
                                // newPath "\\ds\Proj\Std", "\\ds\Std\Cells" becomes
                                // "\\ds\Proj\Std\Cells". Replace rewrites every occurrence, not
                                // only a leading one.
                                var newFolderPath = folder.MappedRepositoryFolder.RepositoryPath.Replace(origPath, newPath);
                                var newFolderId = Dms.Provider.OdmaidFromFolderMoniker(newFolderPath);
                                // When the rebased path does not resolve to an id in the
                                // repository, the child keeps its original path and id.
                                if (!string.IsNullOrEmpty(newFolderId))
                                {
                                    folder.MappedRepositoryFolder.RepositoryPath = newFolderPath;
                                    folder.MappedRepositoryFolder.RepositoryId = newFolderId;
                                }
                            }
                            foreach (var item in subItems.Where(i => i.IsPwMapped))
                            {
                                // Documents are rebased the same way as subfolders and likewise
                                // keep their old reference when the new path does not resolve.
                                var newDocumentPath = item.Document.RepositoryPath.Replace(origPath, newPath);
                                var newDocumentId = Dms.Provider.OdmaidFromDocumentMoniker(newDocumentPath);
                                if (!string.IsNullOrEmpty(newDocumentId))
                                {
                                    item.Document.RepositoryPath = newDocumentPath;
                                    item.Document.RepositoryId = newDocumentId;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without a template a blank project is created with these two options and
                    // saved at once so the file exists before it is populated.
                    project = new Project(projectMoniker)
                    {
                        UseCopyInsteadSymbolicLink = true,
                        UpdateProjectOnOpen = true
                    };
                    project.Save();
                }
                project.Name = cpvm.ProjectName;
                project.Description = cpvm.Description;
                // The working folder is always ensured, even for an empty project, because a
                // working document may be added to it below.
                var wipFolder = CreateIfNotExist(project, FolderRole.Working, "Work in progress");
                if (!cpvm.CreateEmptyProject)
                {
                    if (!string.IsNullOrEmpty(cpvm.WorkingDocument))
                    {
                        var name = Path.GetFileName(cpvm.WorkingDocument);
                        // The working document is stored as a local repository reference; a mapped
                        // drive path is converted to its network path so the reference does not
                        // depend on the local drive mapping.
                        var path = DmsExtenstions.GetNetworkPathFromMappedDrivePath(cpvm.WorkingDocument);
                        var item = new ProjectItem
                        {
                            Name = name,
                            Phase = Phase.ConceptDesign,
                            Type = InformationType.WorkingDesign,
                            Document = new RepositoryObjectRef
                            {
                                Repository = new Repository { RepositoryType = RepositoryType.Local },
                                RepositoryId = path,
                                RepositoryPath = path,
                                OriginalName = name,
                            }
                        };
                        // The item is added both to the working folder and to the project itself.
                        wipFolder.Add(item);
                        project.Add(item);
                    }
                    if (cpvm.PwFolder != null)
                    {
                        Folder pwFolder = cpvm.PwFolder;
                        // When a copy is requested, the chosen folder is copied into the project
                        // folder and the copy is bound instead; failure is handled as in the
                        // template branch, deleting a created repository project document.
                        if (cpvm.CreateCopyOfStandardsFolder)
                        {
                            string folderId;
                            try
                            {
                                folderId = Dms.Provider.Folder.CopyFolder(cpvm.PwFolder.OdmaId, cpvm.ProjectFolder.OdmaId);
                                if (string.IsNullOrEmpty(folderId))
                                {
                                    Ump.Provider.MsgBox(LocalizedStrings.ProjectBrowserViewModel_NewCmdExecute_Cannot_create_copy_of_standards_folder, LocalizedStrings.ProjectBrowserViewModel_NewCmdExecute_Project_Creation, MessageBoxButton.OK, MessageBoxImage.Hand);
                                    if (OdmaidExctenstions.IsOdmaid(projectDocId))
                                        Dms.Provider.Document.Delete(projectDocId);
                                    return;
                                }
                            }
                            catch
                            {
                                Ump.Provider.MsgBox(LocalizedStrings.ProjectBrowserViewModel_NewCmdExecute_Cannot_create_copy_of_standards_folder, LocalizedStrings.ProjectBrowserViewModel_NewCmdExecute_Project_Creation, MessageBoxButton.OK, MessageBoxImage.Hand);
                                if (OdmaidExctenstions.IsOdmaid(projectDocId))
                                    Dms.Provider.Document.Delete(projectDocId);
                                return;
                            }
                            pwFolder = new Folder(folderId, Dms.Provider);
                            // The connected project link is copied from the original folder to the
                            // copy, if the original has one.
                            var pcurGuid = Dms.Provider.Folder.GetConnectedProject(cpvm.PwFolder.OdmaId);
                            if (pcurGuid != Guid.Empty)
                                Dms.Provider.Folder.SetConnectedProject(folderId, pcurGuid);
                        }
                        var stdFolder = CreateIfNotExist(project, FolderRole.Standards, "Standards");
                        // The standards folder is bound to the chosen or copied repository folder
                        // and flagged to fill itself from that folder's content.
                        stdFolder.PopulateWithBoundContent = true;
                        stdFolder.MappedRepositoryFolder = new RepositoryObjectRef
                        {
                            RepositoryId = pwFolder.OdmaId,
                            Repository = new Repository { RepositoryType = RepositoryType.DMS },
                            RepositoryPath = pwFolder.Moniker,
                            OriginalName = pwFolder.Name,
                        };
                        // Pulls the bound folder's repository items into the project under the
                        // standards folder.
                        project.PopulateDmsItems(stdFolder);
                        // Update connect project information
                        var connectprojectId = Dms.Provider.Folder.GetConnectedProject(pwFolder.OdmaId);
                        if (connectprojectId != Guid.Empty)
                        {
                            var info = ConnectClient.ConnectClient.Instance.GetProjectInfo(connectprojectId.ToString());
                            if (info != null)
                            {
                                project.ConnectProjectId = info.Id;
                                project.ConnectProjectName = info.Name;
                            }
                        }
                    }
                    // Ensures the five default role folders; Working and possibly Standards
                    // already exist by now, so only the missing ones are added.
                    if (cpvm.CreateDefaultLocations)
                    {
                        CreateIfNotExist(project, FolderRole.Working, "Work in progress");
                        CreateIfNotExist(project, FolderRole.Standards, "Standards");
                        CreateIfNotExist(project, FolderRole.Backup, "Back up");
                        CreateIfNotExist(project, FolderRole.Publish, "Publish");
                        CreateIfNotExist(project, FolderRole.ExternalContent, "External content");
                    }
                }
                {
                    // The file must be saved before it is uploaded or sent to the share, empty
                    // projects included.
                    project.Save();
                    // A repository document id means the file is written locally, pushed to the
                    // server copy and unlocked; the conditions short-circuit, so the first failure
                    // stops the rest and aborts before the project is opened.
                    if (OdmaidExctenstions.IsOdmaid(projectDocId))
                    {
                        if (!Dms.Provider.Document.SaveLocally(projectDocId) || !Dms.Provider.Document.UpdateServerCopy(projectDocId) ||
                            !Dms.Provider.Document.UnLock(projectDocId, true))
                        {
                            Ump.Provider.MsgBox(LocalizedStrings.Failed_to_create_the_project, LocalizedStrings.ProjectBrowserViewModel_NewCmdExecute_Project_Creation, MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }
                    }
                    else
                    {
                        try
                        {
                            // For a Connect share the project records its share document id and
                            // moniker and is saved again before the share document is created from
                            // it.
                            project.ConnectProjectId = cpvm.ConnectProjectDocument.ID;
                            project.ConnectProjectName = cpvm.ConnectProjectDocument.Moniker;
                            project.Save();
                            var err = cpvm.ConnectProjectDocument.Create();
                            // Anything other than HTTP 200 OK is reported with a description of
                            // the status code and creation stops.
                            if (err != System.Net.HttpStatusCode.OK)
                            {
                                    Ump.Provider.MsgBox(LocalizedStrings.Failed_to_create_the_project + "\n" + err.ToErrorDescription(), LocalizedStrings.ProjectBrowserViewModel_NewCmdExecute_Project_Creation, MessageBoxButton.OK, MessageBoxImage.Hand);
                                    return;
                            }
                        }
                        catch (Exception ex)
                        {
                            Dms.Provider.WriteError("The exception on attepm to create projectwise share project:" + ex.Message);
                            Ump.Provider.MsgBox(LocalizedStrings.Failed_to_create_the_project, LocalizedStrings.ProjectBrowserViewModel_NewCmdExecute_Project_Creation, MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }
                    }
                }
                // A CreateEmptyProject request skips the population above.
                if (_pdm.OpenProject(projectDocId, RecentListViewModel, false))
                    RaiseProjectChanged();
            }
        }

        public bool NewCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Rereads the open project and rebuilds the trees; ReloadCmdCanExecute keeps this from
        /// running without a project.
        /// </summary>
        public void ReloadCmdExecute(object parameter)
        {
            using (new InCommandState(this))
            using (new ScopesLogger())
            {
                ProjectDocument.Reload(true);
                RaiseProjectChanged();
            }
        }

        public bool ReloadCmdCanExecute(object parameter)
        {
            return ProjectDocument != null;
        }

        public void DeleteCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            {
                // Delete is delegated to the selected node's own context menu: the first item
                // whose command has the Delete id is used, so the node type decides what deleting
                // means.
                var deleteItem = SelectedProjectNode.ContextMenuItems.FirstOrDefault(mi => 
                    mi.ItemCommand != null && mi.ItemCommand.CommandId == CommandId.Delete);
                // The item's own CanExecute is checked again at execution time, so a command that
                // became unavailable is not run.
                if (deleteItem != null && deleteItem.ItemCommand.CanExecute(deleteItem.Parameter))
                    deleteItem.ItemCommand.Execute(deleteItem.Parameter);
            }
        }

        public bool DeleteCmdCanExecute(object parameter)
        {
            // Enabled only when a node is selected and its context menu offers a Delete command;
            // the execute check of that command happens later.
            return SelectedProjectNode != null && SelectedProjectNode.ContextMenuItems.Any(mi =>
                mi.ItemCommand != null && mi.ItemCommand.CommandId == CommandId.Delete);
        }

        /// <summary>
        /// Refreshes local copies of every repository and share document in the open project, then
        /// reinitialises the document mapping and rebuilds the trees.
        /// </summary>
        public void DownloadAllCmdExecute(object parameter)
        {
            using (new InCommandState(this))
            using (new ScopesLogger())
            {
                // The project is reloaded first so the item list reflects its current contents.
                ProjectDocument.Reload(true);
                // Used as a set of datasource names that could not be logged into, so each failing
                // datasource costs at most one login attempt and its remaining documents are
                // skipped.
                var failedDatasources = new Dictionary<string, string>();
                // Shared through ref and out arguments across the repository calls in this loop,
                // starting null.
                string ticket = null;
                foreach (var item in ProjectDocument.Project.ItemsFlat.Where(it => it.Document != null && it.Document.Repository.RepositoryType == RepositoryType.DMS))
                {
                    var conn = Dms.Provider.GetConnectionByDocument(item.Document.RepositoryId);
                    // With no connection yet, the document is opened download-only, which may
                    // create one; if that connection is still not logged in, its datasource is
                    // marked failed. The item is skipped afterwards either way.
                    if (conn == null)
                    {
                        bool usedTicket = true;
                        Dms.Provider.Document.Open(item.Document.RepositoryId, OpenDocumentMode.DownloadOnly, ref ticket,
                            ref usedTicket);
                        var newConn = Dms.Provider.GetConnectionByDocument(item.Document.RepositoryId);
                        if (newConn != null && !newConn.IsLoggedIn && !failedDatasources.ContainsKey(newConn.Datasource))
                            failedDatasources.Add(newConn.Datasource, newConn.Datasource);
                        continue;
                    }
                    // A known failed datasource is skipped without retrying; otherwise one login
                    // is attempted and a failure is remembered.
                    if (!conn.IsLoggedIn)
                    {
                        if (failedDatasources.ContainsKey(conn.Datasource))
                            continue;
                        if (!conn.Login())
                        {
                            failedDatasources.Add(conn.Datasource, conn.Datasource);
                            continue;
                        }
                    }
                    // External content items are resolved through the mapped path call rather than
                    // a forced download.
                    if (item.ParentFolder.FolderRole == FolderRole.ExternalContent)
                    {
                        bool bound;
                        ProjectDocument.GetMappedPath(item, true, out bound);
                        continue;
                    }
                    // Forces the local copy to refresh even if it looks current.
                    Dms.Provider.Document.UpdateLocalCopy(item.Document.RepositoryId, UpdateDocumentFlags.Force, out ticket);
                }
                // Share documents get the same treatment: external content is resolved by mapped
                // path, everything else is fetched to a local path.
                foreach (var item in ProjectDocument.Project.ItemsFlat.Where(it => it.Document != null && it.Document.Repository.RepositoryType == RepositoryType.ProjectShare))
                {
                    if (item.ParentFolder.FolderRole == FolderRole.ExternalContent)
                    {
                        bool bound;
                        ProjectDocument.GetMappedPath(item, true, out bound);
                        continue;
                    }
                    item.GetLocalPath(true);
                }
                // Mapping is rebuilt after all downloads so the view uses the new local copies,
                // then the trees are rebuilt.
                ProjectDocument.ReinitialiseDocumentMapping();
                RaiseProjectChanged();
            }
        }

        public bool DownloadAllCmdCanExecute(object parameter)
        {
            return ProjectDocument != null;
        }

        public void ClearIssuesCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            {
                // Clearing does not raise HasNotifications by itself, so the name is raised
                // explicitly, the command is disabled and the popup is closed.
                Notifications.Clear();
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => HasNotifications));
                ClearIssuesCmd.RaiseCanExecuteChanged();
                IsPopupOpened = false;
            }
        }

        public bool ClearIssuesCmdCanExecute(object parameter)
        {
            // Available only while at least one notification is present.
            return HasNotifications;
        }

        public void SettingsCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            {
                // Flips the panel state on the settings view model; the property change handler
                // then mirrors it here and toggles the tabs.
                SettingsViewModel.SettingsShown = !(SettingsViewModel.SettingsShown);
            }
        }

        public bool SettingsCmdCanExecute(object parameter)
        {
            return true;
        }
        #endregion

        //==============================================================================
        #region Notifications
        public bool HasNotifications => Notifications != null && Notifications.Count > 0;

        public ObservableCollection<NotifyItem> Notifications { get; set; }
        public void AddNotification(NotifyItem notification)
        {
            // Keeps the list at 1000 entries at most by dropping the oldest after an add. Example:
            // adding the 1001st entry removes the first one, leaving 1000.
            Notifications.Add(notification);
            if (Notifications.Count > 1000)
                Notifications.Remove(Notifications.First());
            // HasNotifications is computed, so its change and the clear command's availability are
            // raised after every add.
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => HasNotifications));
            ClearIssuesCmd.RaiseCanExecuteChanged();
        }
        #endregion

        //==============================================================================
        #region Properties
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                // Raised only on a real change; Navigate sets this to 0 before selecting a node.
                if (_selectedTabIndex == value) return;
                _selectedTabIndex = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => SelectedTabIndex));
            }
        }
        #endregion

        //==============================================================================
        #region Event handlers

        private void HandleSettingsViewModelPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            // Reacts only to SettingsShown changes; other settings properties are ignored here.
            if (e.PropertyName == PropertySupport.ExtractPropertyName(() => SettingsViewModel.SettingsShown))
            {
                // Copies the panel state, disables the tabs while settings are shown, and raises
                // SettingsShown here because its auto-property setter does not.
                SettingsShown = SettingsViewModel.SettingsShown;
                TabsEnabled = !SettingsShown;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => SettingsShown));
            }
        }

        #endregion
    }
}
