namespace PwdiProjectPresentation.Editors
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DmsApi;
    using PwdiProject;
    using PwdiProjectPresentation.Messages;
    using PwdiProjectPresentation.ProjectPresentation;
    using PwdiProjectPresentation.ProjectStorage;
    using PwdiProjectPresentationDocument;

    /// <summary>
    /// View model for create project dialog window.
    /// </summary>
    public class CreateProjectVm : PropertyObservable
    {
        /// <summary>
        /// Template project.
        /// </summary>
        private ProjectDocument _template;

        /// <summary>
        /// Project name.
        /// </summary>
        private string _projectName;

        /// <summary>
        /// Folder for new location.
        /// </summary>
        private Folder _projectFolder;

        /// <summary>
        /// Document for the new location.
        /// </summary>
        private ProjectShareDocument _projectDocument;

        /// <summary>
        /// PW folder.
        /// </summary>
        private Folder _pwFolder;

        /// <summary>
        /// Empty project?.
        /// </summary>
        private bool _createEmptyProject;

        /// <summary>
        /// Should we create copy of standards folder?.
        /// </summary>
        private bool _createCopyOfStandardsFolder;

        /// <summary>
        /// Local central file.
        /// </summary>
        private string _workingDocument;

        /// <summary>
        /// Initializes a new instance of the CreateProjectVm class.
        /// </summary>
        public CreateProjectVm()
        {
            this.BrowseTemplateProjectCmd = new RelayCommand(
                this.BrowseTemplateProjectCmdCanExecute,
                this.BrowseTemplateProjectCmdExecute);
            this.BrowsePwFolderCmd = new RelayCommand(
                this.BrowsePwFolderCmdCanExecute,
                this.BrowsePwFolderCmdExecute);
            this.BrowseLocalCentralFileCmd = new RelayCommand(
                this.BrowseLocalCentralFileCmdCanExecute,
                this.BrowseLocalCentralFileCmdExecute);
            this.BrowseProjectFolderCmd = new RelayCommand(
                this.BrowseProjectFolderCmdCanExecute,
                this.BrowseProjectFolderCmdExecute);
            this.BrowseConnectProjectCmd = new RelayCommand(
                this.BrowseConnectProjectCmdCanExecute,
                this.BrowseConnectProjectCmdExecute);
            // Starts checked; the CanCopyHaveStandardsFolder getter clears it whenever copying
            // turns out to be impossible, so the view should read that getter after any change of
            // template, PW folder or location.
            this.CreateCopyOfStandardsFolder = true;
        }

        /// <summary>
        /// Gets or sets the template.
        /// </summary>
        public ProjectDocument Template
        {
            get
            {
                return this._template;
            }

            set
            {
                // Reference equality skips the reset of CreateDefaultLocations and all
                // notifications when the same template object is assigned again.
                if (ReferenceEquals(this._template, value))
                {
                    return;
                }

                this._template = value;
                // A new template always clears the default-locations choice, so the user has to
                // opt in again for each template.
                this.CreateDefaultLocations = false;
                this.OnPropertyChanged(nameof(this.CreateDefaultLocations));
                this.OnPropertyChanged(nameof(this.Template));
                this.OnPropertyChanged(nameof(this.CanCreateDefaultLocations));
                this.OnPropertyChanged(nameof(this.CanCreateProject));
                this.OnPropertyChanged(nameof(this.TemplateMoniker));
                this.OnPropertyChanged(nameof(this.HaveStandardsFolder));

                // Warning and copy-availability depend on the template's standards folders, so
                // they are re-raised here together with the creation state.
                this.OnPropertyChanged(nameof(this.WarningText));
                this.OnPropertyChanged(nameof(this.HaveWarning));
                this.OnPropertyChanged(nameof(this.CanCopyHaveStandardsFolder));
            }
        }

        /// <summary>
        /// Gets the moniker for the template.
        /// </summary>
        public string TemplateMoniker
        {
            get
            {
                // Reading Document.Moniker may throw for a template whose document is not
                // reachable; the binding then shows an empty moniker instead of failing.
                try
                {
                    return this.Template != null ? this.Template.Document.Moniker : string.Empty;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets or sets project name.
        /// </summary>
        public string ProjectName
        {
            get
            {
                return this._projectName;
            }

            set
            {
                // No equality check here, so every keystroke re-raises the creation state and
                // warning properties.
                this._projectName = value;

                this.OnPropertyChanged(nameof(this.CanCreateProject));
                this.OnPropertyChanged(nameof(this.WarningText));
                this.OnPropertyChanged(nameof(this.HaveWarning));
                this.OnPropertyChanged(nameof(this.ProjectName));
            }
        }

        /// <summary>
        /// File name of the new project, e.g. a name "Bridge" gives "Bridge.PwdiProj"; a null name
        /// gives just ".PwdiProj".
        /// </summary>
        public string ProjectFilename
        {
            get
            {
                return this.ProjectName + ".PwdiProj";
            }

        }

        /// <summary>
        /// Gets or sets project desciption.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the folder for new location.
        /// </summary>
        public Folder ProjectFolder
        {
            get
            {
                return this._projectFolder;
            }

            set
            {
                if (ReferenceEquals(this._projectFolder, value))
                {
                    return;
                }

                this._projectFolder = value;
                // The document-management folder and the cloud project document are mutually
                // exclusive: choosing one clears the other, and the same properties are raised in
                // both setters.
                this._projectDocument = null;

                this.OnPropertyChanged(nameof(this.ProjectFolder));
                this.OnPropertyChanged(nameof(this.CanCreateProject));
                this.OnPropertyChanged(nameof(this.ProjectFolderMoniker));
                this.OnPropertyChanged(nameof(this.WarningText));
                this.OnPropertyChanged(nameof(this.HaveWarning));
                this.OnPropertyChanged(nameof(this.CanCopyHaveStandardsFolder));
                this.OnPropertyChanged(nameof(this.ReadOnlyProjectName));
                this.OnPropertyChanged(nameof(this.ConnectProjectDocument));
            }
        }

        /// <summary>
        /// Gets or sets the document for new location.
        /// </summary>
        public ProjectShareDocument ConnectProjectDocument
        {
            get
            {
                return this._projectDocument;
            }

            set
            {
                if (ReferenceEquals(this._projectDocument, value))
                {
                    return;
                }

                this._projectDocument = value;
                // Clearing the folder keeps only one target set; ProjectWiseHosted and
                // ConnectHosted read these two fields.
                this._projectFolder = null;

                this.OnPropertyChanged(nameof(this.ProjectFolder));
                this.OnPropertyChanged(nameof(this.CanCreateProject));
                this.OnPropertyChanged(nameof(this.ProjectFolderMoniker));
                this.OnPropertyChanged(nameof(this.WarningText));
                this.OnPropertyChanged(nameof(this.HaveWarning));
                this.OnPropertyChanged(nameof(this.CanCopyHaveStandardsFolder));
                this.OnPropertyChanged(nameof(this.ReadOnlyProjectName));
                this.OnPropertyChanged(nameof(this.ConnectProjectDocument));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the project name is read only.
        /// </summary>
        public bool ReadOnlyProjectName
        {
            get
            {
                // A cloud project supplies its own name, so the name field is locked while a
                // project document is chosen.
                return this._projectDocument != null;
            }
        }

        public bool ConnectHosted
        {
            get
            {
                return this._projectDocument != null;
            }
        }

        public bool ProjectWiseHosted
        {
            get
            {
                return this._projectFolder != null;
            }
        }

        /// <summary>
        /// Gets the moniker for the project folder.
        /// </summary>
        public string ProjectFolderMoniker
        {
            get
            {
                if (this.ProjectFolder == null)
                {
                    return string.Empty;
                }

                return this.ProjectFolder.Moniker;
            }
        }

        /// <summary>
        /// Gets or sets the PW folder.
        /// </summary>
        public Folder PwFolder
        {
            get
            {
                return this._pwFolder;
            }

            set
            {
                if (ReferenceEquals(this._pwFolder, value))
                {
                    return;
                }

                this._pwFolder = value;
                this.OnPropertyChanged(nameof(this.PwFolder));
                this.OnPropertyChanged(nameof(this.CanCreateProject));
                this.OnPropertyChanged(nameof(this.FolderMoniker));
                this.OnPropertyChanged(nameof(this.HaveStandardsFolder));
                this.OnPropertyChanged(nameof(this.WarningText));
                this.OnPropertyChanged(nameof(this.HaveWarning));
                this.OnPropertyChanged(nameof(this.CanCopyHaveStandardsFolder));
            }
        }

        /// <summary>
        /// Gets a value indicating whether standards folder have been selected.
        /// </summary>
        public bool HaveStandardsFolder
        {
            get
            {
                if (this.Template != null && this.Template.Project != null)
                {
                    // A template that already holds a standards folder counts as having one, even
                    // with no PW folder picked.
                    if (this.Template.Project.Folders.Any(f => f.FolderRole == FolderRole.Standards))
                    {
                        return true;
                    }
                }

                if (this.PwFolder != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether project can copy standards from template folder.
        /// </summary>
        public bool CanCopyHaveStandardsFolder
        {
            get
            {
                // This getter also writes CreateCopyOfStandardsFolder: every path that returns
                // false, except the cloud one and the one with no location, forces the copy off.
                if (!this.HaveStandardsFolder)
                {
                    this.CreateCopyOfStandardsFolder = false;
                    return false;
                }

                // A cloud project target never allows copying, nor does a location not chosen yet,
                // but the user's copy choice is left unchanged on this path.
                if (this.ConnectProjectDocument != null || this.ProjectFolder == null)
                {
                    return false;
                }

                var projectDataSource = this.ProjectFolder.OdmaId.GetDatasource();
                if (this.PwFolder != null)
                {
                    // Copying needs a PW folder that is distinct from the project folder and in
                    // the same datasource, since the copy happens within one datasource.
                    if (this.ProjectFolder.OdmaId == this.PwFolder.OdmaId || this.PwFolder.OdmaId.GetDatasource() != projectDataSource)
                    {
                        this.CreateCopyOfStandardsFolder = false;
                        return false;
                    }
                }

                if (this.Template != null && this.Template.Project != null)
                {
                    // Every mapped standards folder of the template must live in the project's
                    // datasource; an empty set passes, as All is true for no items.
                    if (!this.Template.Project.Folders.Where(
                        f => f.FolderRole == FolderRole.Standards && f.IsPwMapped).All(
                            f => f.MappedRepositoryFolder.RepositoryId.GetDatasource() == projectDataSource))
                    {
                        this.CreateCopyOfStandardsFolder = false;
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Gets the folder moniker.
        /// </summary>
        public string FolderMoniker
        {
            get
            {
                if (this.PwFolder == null)
                {
                    return string.Empty;
                }

                return this.PwFolder.Moniker;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the project is empty.
        /// </summary>
        public bool CreateEmptyProject
        {
            get
            {
                return this._createEmptyProject;
            }

            set
            {
                if (value == this._createEmptyProject)
                {
                    return;
                }

                this._createEmptyProject = value;
                // An empty project drops the template, PW folder and working document; these
                // setters raise their own notifications first.
                if (this._createEmptyProject)
                {
                    this.Template = null;
                    this.PwFolder = null;
                    this.WorkingDocument = null;
                }

                this.OnPropertyChanged(nameof(this.CanCreateProject));
                this.OnPropertyChanged(nameof(this.WarningText));
                this.OnPropertyChanged(nameof(this.HaveWarning));

                // The browse commands for template, PW folder and central file are disabled for an
                // empty project, so their can-execute state is refreshed.
                this.BrowseTemplateProjectCmd.RaiseCanExecuteChanged();
                this.BrowsePwFolderCmd.RaiseCanExecuteChanged();
                this.BrowseLocalCentralFileCmd.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether we want to create default locations.
        /// </summary>
        public bool CreateDefaultLocations { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether should copy standards from template. Copy only if standards exist in database that contains project folder.
        /// </summary>
        public bool CreateCopyOfStandardsFolder
        {
            get
            {
                return this._createCopyOfStandardsFolder;
            }

            set
            {
                if (value == this._createCopyOfStandardsFolder)
                {
                    return;
                }

                this._createCopyOfStandardsFolder = value;
                this.OnPropertyChanged(nameof(this.CreateCopyOfStandardsFolder));
            }
        }

        /// <summary>
        /// Gets a value indicating whether we can create default locations.
        /// </summary>
        public bool CanCreateDefaultLocations
        {
            get
            {
                if (this.Template == null)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets or sets the local document that project will attach.
        /// </summary>
        public string WorkingDocument
        {
            get
            {
                return this._workingDocument;
            }

            set
            {
                // String comparison here is by value, so setting the same path again raises
                // nothing.
                if (this._workingDocument == value)
                {
                    return;
                }

                this._workingDocument = value;
                this.OnPropertyChanged(nameof(this.WorkingDocument));
                this.OnPropertyChanged(nameof(this.CanCreateProject));
                this.OnPropertyChanged(nameof(this.WarningText));
                this.OnPropertyChanged(nameof(this.HaveWarning));
            }
        }

        /// <summary>
        /// Gets or sets select templete project command.
        /// </summary>
        public RelayCommand BrowseTemplateProjectCmd { get; set; }

        /// <summary>
        /// Gets or sets select pw folder command.
        /// </summary>
        public RelayCommand BrowsePwFolderCmd { get; set; }

        /// <summary>
        /// Gets or sets select connect project command.
        /// </summary>
        public RelayCommand BrowseConnectProjectCmd { get; set; }

        /// <summary>
        /// Gets or sets select local central file command.
        /// </summary>
        public RelayCommand BrowseLocalCentralFileCmd { get; set; }

        /// <summary>
        /// Gets or sets folder location command.
        /// </summary>
        public RelayCommand BrowseProjectFolderCmd { get; set; }

        /// <summary>
        /// Select template project command execute.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        public void BrowseTemplateProjectCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            {
                var projectPresentationDialog = new DmsApi.Dialogs.SelectDocumentDialog(PwdiProjectPresentationDms.Dms.Provider);
                projectPresentationDialog.MultipleSelection = false;
                projectPresentationDialog.AllowLocal = false;
                projectPresentationDialog.AllowDSSwitch = true;
                // Builds the filter "*.PwdiProj |*.PwdiProj||" so only project files are offered.
                projectPresentationDialog.Filter = string.Format("*{0} |*{0}||", ".PwdiProj");
                projectPresentationDialog.ReadOnly = true;
                projectPresentationDialog.Title = LocalizedStrings.CreateProjectVm_BrowseTemplateProjectCmdExecute_Select_template_project;
                if (projectPresentationDialog.ShowDialog() == DmsDialogResult.OK)
                {
                    try
                    {
                        var project = DmsApi.Storage.DmsDocument.FromOdmaid(PwdiProjectPresentationDms.Dms.Provider, projectPresentationDialog.SelectedOdmaids[0]);
                        // A forced refresh of the local copy makes sure the template is read from
                        // the latest server version.
                        project.UpdateLocalCopy(UpdateDocumentFlags.Force);
                        var loadedProject =
                            new ProjectDocument(
                                new PwProjectDocument(project));

                        // A project with no loaded version is ignored silently and the previous
                        // template stays.
                        if (string.IsNullOrEmpty(loadedProject.Project.LoadedVersion))
                        {
                            return;
                        }

                        this.Template = loadedProject;

                        // A template with its own standards folder replaces the separately picked
                        // PW folder, and browsing for one becomes disabled.
                        if (this.Template.Project.Folders.Any(f => f.FolderRole == FolderRole.Standards))
                        {
                            this.PwFolder = null;
                            this.BrowseProjectFolderCmd.RaiseCanExecuteChanged();
                        }

                        this.BrowsePwFolderCmd.RaiseCanExecuteChanged();
                    }
                    catch (Exception ex)
                    {
                        Ump.Provider.WriteError(LocalizedStrings.ProjectDocumentManager_OpenProject_Cannot_open_the_project_ + ex.Message, true);
                    }
                }
            }
        }

        /// <summary>
        /// Select template project command can execute method.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>True if command can execute, false otherwise.</returns>
        public bool BrowseTemplateProjectCmdCanExecute(object parameter)
        {
            return !this.CreateEmptyProject;
        }

        /// <summary>
        /// Select pw folder command exceute method.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        public void BrowsePwFolderCmdExecute(object parameter)
        {
            // Passing the current id preselects it in the folder dialog; the dialog writes the
            // chosen id back through the ref argument.
            var selectedFolderOdmaid = this.PwFolder != null ? this.PwFolder.OdmaId : string.Empty;

            if (
                PwdiProjectPresentationDms.Dms.Provider.UI.SelectFolder(
                    LocalizedStrings.CreateProjectVm_BrowsePwFolderCmdExecute_Include_folder_to_the_project,
                    true,
                    false,
                    ref selectedFolderOdmaid,
                    true) == DmsDialogResult.OK)
            {
                this.PwFolder = new Folder(selectedFolderOdmaid, PwdiProjectPresentationDms.Dms.Provider);
            }
        }

        /// <summary>
        /// Select pw folder command can execute.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>True if can execute, false otherwise.</returns>
        public bool BrowsePwFolderCmdCanExecute(object parameter)
        {
            if (!this.CreateEmptyProject)
            {
                if (this.Template != null)
                {
                    // Assumes a non-null template has a loaded Project; the PW folder can only be
                    // picked when the template has no standards folder.
                    return !this.Template.Project.Folders.Any(f => f.FolderRole == FolderRole.Standards);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Select local central file command execute.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        public void BrowseLocalCentralFileCmdExecute(object parameter)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Multiselect = false,
                Title = LocalizedStrings.CreateProjectVm_BrowseLocalCentralFileCmdExecute_Select_central_model_document,
                Filter = LocalizedStrings.CreateProjectVm_BrowseLocalCentralFileCmdExecute_Revit_Projects + "|*.rvt"
            };
            if (dlg.ShowDialog() == true)
            {
                this.WorkingDocument = dlg.FileName;
            }
        }

        /// <summary>
        /// Select local central file command can execute.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>True if command can execute, false otherwise.</returns>
        public bool BrowseLocalCentralFileCmdCanExecute(object parameter)
        {
            return !this.CreateEmptyProject;
        }

        /// <summary>
        /// Select connect project command execute.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        public void BrowseConnectProjectCmdExecute(object parameter)
        {
            string selectedProjectId = string.Empty;
            string selectedProjectName = string.Empty;
            if (ConnectClient.ConnectClient.Instance.ChooseProject(LocalizedStrings.CreateProjectVm_BrowseConnectProjectCmdExecute_Select_Project, 0, ref selectedProjectId, ref selectedProjectName))
            {
                var projectDocument = new ProjectShareDocument(selectedProjectId, selectedProjectName);
                // A cloud project that already holds a project document is refused with an error
                // and nothing is selected.
                if (projectDocument.Exists)
                {
                    Ump.Provider.MsgBox(
                        LocalizedStrings.CreateProjectVm_BrowseConnectProjectCmdExecute_The_project_is_already_created_here,
                        LocalizedStrings.CreateProjectWindow_Ok_Click_Project_creation_error,
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Error);
                    return;
                }

                this.ConnectProjectDocument = projectDocument;
                // The name comes from the chosen cloud project and is read-only from here on.
                this.ProjectName = selectedProjectName;
            }
        }

        /// <summary>
        /// Select connect project command can execute.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>True if command can execute, false otherwise.</returns>
        public bool BrowseConnectProjectCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Select location folder command execute.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        public void BrowseProjectFolderCmdExecute(object parameter)
        {
            var selectedFolderOdmaid = this.ProjectFolder != null ? this.ProjectFolder.OdmaId : string.Empty;

            if (PwdiProjectPresentationDms.Dms.Provider.UI.SelectFolder(
                LocalizedStrings.CreateProjectVm_BrowseProjectFolderCmdExecute_Select_folder_for_the_project,
                true,
                false,
                ref selectedFolderOdmaid,
                true) == DmsDialogResult.OK)
            {
                this.ProjectFolder = new Folder(selectedFolderOdmaid, PwdiProjectPresentationDms.Dms.Provider);

                // We don't want to overwrite project name if user already entered it
                if (string.IsNullOrEmpty(this.ProjectName))
                {
                    this.ProjectName = this.ProjectFolder.Name;
                }
            }
        }

        /// <summary>
        /// Select location folder command can execute.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>True if command can execute, false otherwise.</returns>
        public bool BrowseProjectFolderCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether project can be created.
        /// </summary>
        public bool CanCreateProject
        {
            get
            {
                // project name cannot be null
                if (this.ProjectName == null)
                {
                    return false;
                }

                // We don't want to have project with folder null name
                if (this.ProjectName.Trim().Length == 0)
                {
                    return false;
                }

                // Either target is enough: a document-management folder or a cloud project
                // document.
                return this.ProjectFolder != null || null != this.ConnectProjectDocument;
            }
        }

        /// <summary>
        /// Gets warning text.
        /// </summary>
        public string WarningText
        {
            get
            {
                string warningText = string.Empty;

                if (string.IsNullOrEmpty(this.ProjectName))
                {
                    // Each warning ends with a line break, joined one after another.
                    warningText += LocalizedStrings.Project_name_requried + "\r\n";
                }

                if (this.ProjectFolder == null && this.ConnectProjectDocument == null)
                {
                    warningText += LocalizedStrings.Place_where_project_should_be_saved__required_ + "\r\n";
                }

                // Copying standards into the very folder they come from is warned about only while
                // the copy option is still on.
                if (this.ProjectFolder != null && this.PwFolder != null && this.ProjectFolder.OdmaId == this.PwFolder.OdmaId && this.CreateCopyOfStandardsFolder)
                {
                    warningText += LocalizedStrings.CreateProjectVm_WarningText_4;
                }

                // Drops the trailing "\r\n" of the last warning so the shown text does not end
                // with an empty line.
                if (warningText.EndsWith("\r\n"))
                {
                    warningText = warningText.Remove(warningText.Length - 2);
                }

                return warningText;
            }
        }

        /// <summary>
        /// Gets a value indicating whether project warning should be hidden or shown.
        /// </summary>
        public bool HaveWarning
        {
            get
            {
                // Builds the whole warning text on each read, so every notification of HaveWarning
                // recomputes it.
                return !string.IsNullOrEmpty(this.WarningText);
            }
        }
    }
}
