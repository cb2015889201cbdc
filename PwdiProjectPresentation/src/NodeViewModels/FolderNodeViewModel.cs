/*
 * Shows a project folder as a node in the project tree. Its icon comes from the folder role, and
 * three mapping flags come from the repository type of the mapped folder. Its context menu changes
 * depending on whether the folder is bound to a repository. Child nodes are built lazily from the
 * subfolders, followed by the items sorted by name, and are dropped and rebuilt after a
 * synchronise. The create-folder, create-item and synchronise commands each run inside a
 * ProjectLocker, stop with a message box if the lock is not taken, and set NeedUpdate only once
 * the change has gone through. Deleting removes the collected descendant items and folders from
 * the project before the folder itself is removed from the project and from its parent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System;
using System.Windows;
using DmsApi;
using PwdiProject;
using static PwdiProjectPresentation.Messages.Ump;
using PwdiProjectPresentation;
using PwdiProjectPresentation.Editors;
using PwdiProjectPresentation.Converters;
using PwdiProjectPresentation.FeatureTracking;
using PwdiProjectPresentation.ConnectClient;
using PwdiProjectPresentation.ProjectShare;
using PwdiProjectPresentationDms;
using PwdiProjectPresentation.Utils;
using DmsApi.Interfaces;

namespace PwdiProjectPresentation.NodeViewModels
{
    public class FolderNodeViewModel : BaseTreeNodeWithCommandsVm
    {
        /// <summary>
        /// Casts the node's Object, so it yields null when the node wraps something other than a
        /// ProjectFolder.
        /// </summary>
        private ProjectFolder Pfolder
        {
            get { return Object as ProjectFolder; }
        }

        public FolderNodeViewModel(BaseTreeNodeWithCommandsVm parent, ProjectFolder pfolder,
            ProjectPresentation.IProjectHolder ph)
            : base(parent, pfolder, ph)
        {
            // The icon is set here for the first node view and set again in UpdateContextMenu, so
            // a later change of folder role shows up when the menu is rebuilt.
            Image = FolderRoleToImageConverter.GetImage(pfolder.FolderRole);
            UpdateMappingState();
        }

        private void UpdateMappingState()
        {
            // The three flags are reset first, so a folder whose mapping was removed shows as
            // unmapped.
            IsPwMapped = false;
            IsLocalMapped = false;
            IsProjectShareMapped = false;
            // If there is no mapped repository folder, all three flags stay false. A repository
            // type other than DMS, Local or ProjectShare also leaves all three false. Since the
            // three checks compare one value with three distinct enum members, at most one flag
            // ends up true.
            if (Pfolder.MappedRepositoryFolder != null)
            {
                if (Pfolder.MappedRepositoryFolder.Repository.RepositoryType == RepositoryType.DMS)
                {
                    IsPwMapped = true;
                }
                
                if (Pfolder.MappedRepositoryFolder.Repository.RepositoryType == RepositoryType.Local)
                {
                    IsLocalMapped = true;
                }

                if (Pfolder.MappedRepositoryFolder.Repository.RepositoryType == RepositoryType.ProjectShare)
                {
                    IsProjectShareMapped = true;
                }
            }
           
        }

        protected override void UpdateItemView()
        {
            // Refreshing the item view only recomputes the mapping flags from the current mapped
            // repository folder.
            UpdateMappingState();
        }

        protected override void UpdateContextMenu()
        {
            Image = FolderRoleToImageConverter.GetImage(Pfolder.FolderRole);
            // The menu list is rebuilt from scratch on every call. Its order is create folder,
            // create item, delete, the bound-folder group, any observer entries, a separator and
            // finally Properties.
            _contextMenuItems = new List<ContextMenuItem>();

            // An entry is added only if its can-execute check passes when the menu is built. The
            // command also holds the same check, so it is evaluated again when the command runs.
            if (CreateFolderCanExecute(Pfolder))
            {
                _contextMenuItems.Add(new ContextMenuItem()
                {
                    Name = LocalizedStrings.FolderNodeViewModel_UpdateContextMenu_Create_Folder___,
                    Parameter = Object,
                    ItemCommand = new ObservableCommand(CreateFolderCanExecute, CreateFolderCmdExecute, Object, CommandId.CreateFolder)
                });
            }

            if (CreateItemCanExecute(Pfolder))
            {
                _contextMenuItems.Add(new ContextMenuItem()
                {
                    Name = LocalizedStrings.FolderNodeViewModel_UpdateContextMenu_Create_item___,
                    Parameter = Object,
                    ItemCommand = new ObservableCommand(CreateItemCanExecute, CreateItemCmdExecute, Object, CommandId.CreateItem)
                });
            }

            _contextMenuItems.Add(new ContextMenuItem()
            {
                Name = LocalizedStrings.FolderNodeViewModel_UpdateContextMenu_Delete,
                Parameter = Object,
                ItemCommand = new ObservableCommand(DeleteCmdCanExecute, DeleteCmdExecute, Object, CommandId.Delete)
            });

            // Show in explorer and Synchronise appear only for folders that have a mapped
            // repository folder, which matches their can-execute checks.
            if (Pfolder.MappedRepositoryFolder != null)
            {
                if (_contextMenuItems.Any())
                {
                    // This separator divides the repository commands from the editing commands
                    // above them.
                    _contextMenuItems.Add(ContextMenuItem.Separator);
                }

                _contextMenuItems.Add(new ContextMenuItem()
                {
                    Name = LocalizedStrings.FolderNodeViewModel_UpdateContextMenu_Show_in_explorer,
                    Parameter = Object,
                    ItemCommand = new ObservableCommand(ShowInExplorerCmdCanExecute, ShowInExplorerCmdExecute, Object, CommandId.ShowInExplorer)
                });
                _contextMenuItems.Add(new ContextMenuItem()
                {
                    Name = LocalizedStrings.FolderNodeViewModel_UpdateContextMenu_Synchronise_content,
                    Parameter = Object,
                    ItemCommand = new ObservableCommand(SynchroniseCmdCanExecute, SynchroniseCmdExecute, Object, CommandId.Synchronise)
                });
            }

            // When an observer is registered, it may append its own entries for this object. They
            // land before the closing separator and the Properties entry.
            if (ObservableCommand.Observer != null)
                ObservableCommand.Observer.AddCustomItemsToMenu(Object, _contextMenuItems);

            _contextMenuItems.Add(ContextMenuItem.Separator);

            // The Properties entry is wired to the rename command pair under CommandId.Rename, and
            // that pair opens the editor described by EditorDialog.
            _contextMenuItems.Add(new ContextMenuItem()
            {
                Name = LocalizedStrings.FolderNodeViewModel_UpdateContextMenu_Properties___,
                Parameter = Object,
                ItemCommand = new ObservableCommand(RenameCmdCanExecute, RenameCmdExecute, Object, CommandId.Rename)
            });


            // Raises a change notification for ContextMenuItems so that bound views pick up the
            // new list.
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ContextMenuItems));
        }

        protected override bool HandleDeleteThisItem()
        {
            var allFolders = new List<ProjectFolder>();
            var allItems = new List<ProjectItem>();
            // Fills the two lists with the descendant folders and items of this folder. They are
            // used both for the link check and for the removals that follow.
            Pfolder.CollectChildren(allFolders, allItems);
            // Caps how many linking project names are listed. With 7 linked projects, the first 5
            // names are joined by newlines and "..." is appended. With 3 linked projects, the 3
            // names are followed by "\n". In both cases the whole text is then wrapped in a
            // leading and a trailing newline.
            var maxProjects = 5;
            //check a links 
            var masterProjectNodes = _ph.ProjectDocument.Project
                .GetMasterProjects(allItems);

            if (masterProjectNodes.Count > 0)
            {
                var names = masterProjectNodes.Take(maxProjects)
                .Select((item) =>
                {
                    return item.Name;
                })
                .Aggregate((i, j) => { return i + "\n" + j; });
                names += masterProjectNodes.Count > maxProjects ? "..." : "\n";
                names = "\n" + names + "\n";

                names = string.Format(LocalizedStrings.FolderNodeViewModel_HandleDeleteThisItem_Items_in_selected_to_delete_folder_are_linked_by_project_s_Are_you_sure_you_want_to_exclude_selected_item_anyway, masterProjectNodes.Count, names);

                if (MessageBoxResult.Yes != Provider.MsgBox(names, LocalizedStrings.FolderNodeViewModel_HandleDeleteThisItem_Delete_folder,
                   MessageBoxButton.YesNo, MessageBoxImage.Question))
                {
                    // Any answer other than Yes cancels the delete, and returning false here
                    // happens before anything has been removed from the project.
                    return false;
                }
            }

            
            //first delete items. and folders
            foreach (var item in allItems)
            {
                // Every collected item is removed first. After that, each collected folder's own
                // Items are removed, and then the folder itself.
                _ph.ProjectDocument.Project.Remove(item);
            }
            foreach (var folder in allFolders)
            {
                foreach (var item in folder.Items)
                {
                    _ph.ProjectDocument.Project.Remove(item);
                }
                _ph.ProjectDocument.Project.Remove(folder);
            }
            //next remove this folder from parent and from project
            _ph.ProjectDocument.Project.Remove(Pfolder);
            if (Pfolder.ParentFolder != null)
            {
                Pfolder.ParentFolder.Remove(Pfolder);
            }

            return true;
        }

        protected override Window EditorDialog
        {
            get
            {
                // Each get builds a new window whose view model edits Pfolder directly rather than
                // a copy.
                return new FolderEditorWindow()
                {
                    Title =  LocalizedStrings.FolderNodeViewModel_EditorDialog_Folder_Properties,
                    DataContext = new FolderEditorViewModel()
                    {
                        Project = _ph.ProjectDocument.Project,
                        ProjectDocument = _ph.ProjectDocument,
                        Folder = Pfolder,
                        ParameterProvider = _ph.ParameterProvider
                    }
                };
            }
        }

        public void CreateFolderCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            {
                // Every step below runs while the project lock is held. Returning early from the
                // using block releases the lock without marking the project for update.
                using (var locker = new ProjectLocker(_ph.ProjectDocument))
                {
                    if (!locker.Locked)
                    {
                        Provider.MsgBox(LocalizedStrings.FolderNodeViewModel_CreateFolderCmdExecute_Cannot_lock_project,
                            LocalizedStrings
                                .FolderNodeViewModel_CreateFolderCmdExecute_Create_Folder,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        return;
                    }

                    // Looking up the Id confirms that the folder is still part of the project
                    // before anything is added to it. A null Pfolder is rejected here as well.
                    if (Pfolder == null ||
                        _ph.ProjectDocument.Project.GetAllFolders().FirstOrDefault(fld => fld.Id == Pfolder.Id) == null)
                    {
                        Provider.MsgBox(LocalizedStrings.FolderNodeViewModel_CreateFolderCmdExecute_Parent_folder_is_not_found_in_project, 
                            LocalizedStrings
                                .FolderNodeViewModel_CreateFolderCmdExecute_Create_Folder,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        return;
                    }
                    // The new folder gets its Project but no parent until the dialog is confirmed.
                    // Cancelling the dialog simply drops the object.
                    var newFolder = new ProjectFolder()
                    {
                        Project = _ph.ProjectDocument.Project,
                    };
                    var editor = new FolderEditorWindow()
                    {
                        Title =
                            LocalizedStrings.FolderNodeViewModel_CreateFolderCmdExecute_Create_Folder,
                        DataContext = new FolderEditorViewModel()
                        {
                            Project = _ph.ProjectDocument.Project,
                            ProjectDocument = _ph.ProjectDocument,
                            Folder = newFolder,
                            ParameterProvider = _ph.ParameterProvider
                        }
                    };

                    if (editor.ShowDialog() == true)
                    {
                        _ph.ProjectDocManager.TrackFeature(FeatureTrackingIds.CreateLocation);
                        Pfolder.Add(newFolder);
                        // The new folder node goes after the existing folder nodes. It is inserted
                        // before the first item node, or at the end if there are none. For
                        // example, with children [F1, F2, I1] it is inserted at index 2.
                        var firstItem = _children.FirstOrDefault(i => i is ItemNodeViewModel);
                        var addPosition = firstItem != null ? _children.IndexOf(firstItem) : _children.Count;
                        _children.Insert(addPosition, new FolderNodeViewModel(this, newFolder, _ph));
                        // NeedUpdate is set only on this confirmed path. A failed lock, a missing
                        // folder or a cancelled dialog leaves it unset.
                        locker.NeedUpdate = true;

                        OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Children));
                    }
                }
            }
        }

        public bool CreateFolderCanExecute(object parameter)
        {
            // Folders cannot be created inside the Trash folder. In a mapped folder they can be
            // created only when the folder is not populated with bound content.
            return Pfolder.FolderRole != FolderRole.Trash &&
                   (Pfolder.MappedRepositoryFolder == null || !Pfolder.PopulateWithBoundContent);
        }

       
        public void CreateItemCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            {
                using (var locker = new ProjectLocker(_ph.ProjectDocument))
                {
                    if (!locker.Locked)
                    {
                        Provider.MsgBox(LocalizedStrings.FolderNodeViewModel_CreateFolderCmdExecute_Cannot_lock_project,
                            LocalizedStrings
                                .FolderNodeViewModel_CreateItemCmdExecute_Create_Item, MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        return;
                    }
                    if (Pfolder == null ||
                        _ph.ProjectDocument.Project.GetAllFolders().FirstOrDefault(f => f.Id == Pfolder.Id) == null)
                    {
                        Provider.MsgBox(LocalizedStrings.FolderNodeViewModel_CreateFolderCmdExecute_Parent_folder_is_not_found_in_project,
                            LocalizedStrings
                                .FolderNodeViewModel_CreateItemCmdExecute_Create_Item, MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        return;
                    }
                    // ParentFolder is set before the editor opens, so the editor sees where the
                    // item will live. The item joins the folder and the project only after the
                    // dialog is confirmed.
                    var newItem = new ProjectItem
                    {
                        ParentFolder = Pfolder
                    };
                    var editor = new ItemEditorWindow()
                    {
                        Title =  LocalizedStrings.FolderNodeViewModel_CreateItemCmdExecute_Create_Item,
                        DataContext = new ItemEditorViewModel()
                        {
                            ProjectDocument = _ph.ProjectDocument,
                            Item = newItem
                        }
                    };
            
                    if (editor.ShowDialog() == true)
                    {
                        _ph.ProjectDocManager.TrackFeature(FeatureTrackingIds.CreateItem);
                        Pfolder.Add(newItem);
                        _ph.ProjectDocument.Project.Add(newItem);
                        // The new item node is added at the end, so it is not kept in name order.
                        // The name sort is applied only when Children is rebuilt.
                        _children.Add(new ItemNodeViewModel(this, newItem, _ph));
                        locker.NeedUpdate = true;
                        OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Children));
                    }
                }
            }
        }

        public bool CreateItemCanExecute(object parameter)
        {
            // Items can be created by hand only in folders that are not mapped to a repository.
            return Pfolder.MappedRepositoryFolder == null;
        }

        public bool ShowInExplorerCmdCanExecute(object parameter)
        {
            return Pfolder.MappedRepositoryFolder != null;
        }

        public void ShowInExplorerCmdExecute(object parameter)
        {
            try
            {
                // Folders mapped to ProjectShare open a portal URL built from the connect project
                // id and the repository id. All other mapped folders pass their repository path
                // straight to Process.Start.
                if (Pfolder.IsProjectShareMapped)
                {
                    var url = ProjectShareAPI.GetPortalFolderUrl(Pfolder.Project.ConnectProjectId, Pfolder.MappedRepositoryFolder.RepositoryId);
                    System.Diagnostics.Process.Start(url);
                }
                else
                {
                    System.Diagnostics.Process.Start(Pfolder.MappedRepositoryFolder.RepositoryPath);
                }
              
            }
            catch
            {
                // Any exception from either branch shows a message. The message quotes the
                // repository path even when the ProjectShare branch failed.
                Provider.MsgBox(string.Format(LocalizedStrings.CannotOpenLocation, Pfolder.MappedRepositoryFolder.RepositoryPath), LocalizedStrings.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public bool SynchroniseCmdCanExecute(object parameter)
        {
           return Pfolder.MappedRepositoryFolder != null;
        }

        public void SynchroniseCmdExecute(object parameter)
        {
            // The whole synchronise runs inside InCommandState for the browser view model and
            // inside the project lock. The mapping type then decides which populate call fills the
            // folder.
            using (new InCommandState(_ph.ProjectBrowserViewModel))
            {
                using (new ScopesLogger())
                {
                    using (var locker = new ProjectLocker(_ph.ProjectDocument))
                    {
                        if (!locker.Locked)
                        {
                            Provider.MsgBox(LocalizedStrings.FolderNodeViewModel_CreateFolderCmdExecute_Cannot_lock_project,
                                LocalizedStrings
                                    .FolderNodeViewModel_SynchroniseCmdExecute_Synchonise, MessageBoxButton.OK,
                                MessageBoxImage.Error);
                            return;
                        }
                        if (Pfolder.IsPwMapped)
                        {
                            var folder = Pfolder.GetFolder();
                            // The connection is looked up from the folder's OdmaId. If there is no
                            // connection, or the login fails, the command returns without a
                            // message and without setting NeedUpdate.
                            IConnection connection = Dms.Provider.GetConnectionByFolder(folder.OdmaId);
                            if (connection == null)
                            {
                                return;
                            }
                            if (!connection.IsLoggedIn)
                            {
                                if (!connection.Login())
                                {
                                    return;
                                }
                            }

                            // The content is populated before the stored repository path is
                            // refreshed from the folder moniker.
                            _ph.ProjectDocument.Project.PopulateDmsItems(Pfolder);

                            // just set root moniker
                            if (!DmsApi.Folder.IsNullOrNotDms(folder))
                            {
                                Pfolder.MappedRepositoryFolder.RepositoryPath = folder.Moniker;
                            }
                        }
                        else if (Pfolder.IsProjectShareMapped)
                        {
                            // ProjectShare content is populated only while the connect client has
                            // a current user name. Without one, nothing is populated, but the
                            // children are still dropped and rebuilt below.
                            if (!string.IsNullOrEmpty(ConnectClient.ConnectClient.Instance.CurrentUserName))
                                _ph.ProjectDocument.Project.PopulateProjectShareItems(Pfolder);
                        }
                        else
                        {
                            _ph.ProjectDocument.Project.PopulateLocalItems(Pfolder);
                        }

                        //PW bounded folders hosted by project must be bounded with project on company data sourde.
                        if (Pfolder.FolderRole == FolderRole.Standards && Pfolder.IsPwMapped && _ph.ProjectDocument.IsProjectWiseHosted)
                        {
                            Guid projectGuid = Dms.Provider.Folder.GetConnectedProject(Pfolder.MappedRepositoryFolder.RepositoryId);        
                            // Guid.Empty means the repository folder has no connected project, and
                            // in that case the project's connect id and name stay unchanged.
                            if (projectGuid != Guid.Empty)
                            {
                                var projectInfo = ConnectClient.ConnectClient.Instance.GetProjectInfo(projectGuid.ToString());
                                if (projectInfo != null)
                                {
                                    _ph.ProjectDocument.Project.ConnectProjectId = projectInfo.Id;
                                    _ph.ProjectDocument.Project.ConnectProjectName = projectInfo.Name;
                                    // Once the connect id and name have changed, the root node
                                    // rebuilds its own context menu.
                                    Root.RaiseUpdateContextMenu();
                                }
                            }
                        }

                                                
                        locker.NeedUpdate = true;
                        _children = null; // drop current children - forse the update
                        // The current-object notification is raised after the children are
                        // dropped, so the next read of Children rebuilds them from the freshly
                        // populated folder.
                        _ph.RaiseCurrentObjectUpdated(Pfolder);
                        OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Children));

                    }
                }
            }
        }

        public override ObservableCollection<BaseTreeNodeVm> Children
        {
            get
            {
                // A null _children marks the list as not yet built, or dropped after a
                // synchronise. Subfolders keep their stored order, and items are sorted by name
                // after them.
                if (_children == null)
                {
                    _children = new ObservableCollection<BaseTreeNodeVm>();
                    foreach (var folder in Pfolder.Folders)
                    {
                        _children.Add(new FolderNodeViewModel(this, folder, _ph));
                    }

                    foreach (var item in Pfolder.Items.OrderBy(c => c.Name))
                    {
                        _children.Add(new ItemNodeViewModel(this, item, _ph));
                    }
                }

                return _children;
            }
        }

        public override void UpdateChildren(Dictionary<Guid, NamedObject> actualObjects)
        {
            //folder execute update for child folders.
            UpdateChildren<FolderNodeViewModel, ProjectFolder>(actualObjects, Pfolder.Folders);
            UpdateChildren<ItemNodeViewModel, ProjectItem>(actualObjects, Pfolder.Items);
        }
        
        /// <summary>
        /// True for any mapped repository folder. IsPwBound narrows this to DMS repositories only.
        /// </summary>
        public bool IsBound
        {
            get
            {
                return Pfolder.MappedRepositoryFolder != null;
            }
        }
        public bool IsPwBound
        {
            get
            {
                return Pfolder.MappedRepositoryFolder != null && Pfolder.MappedRepositoryFolder.Repository.RepositoryType == RepositoryType.DMS;
            }
        }

          /// <summary>
          /// True only for the ExternalContent and Attachments folder roles, whatever the current
          /// mapping is.
          /// </summary>
          public bool NeesdMapping {
            get
            {
                return  Pfolder.FolderRole == FolderRole.ExternalContent || Pfolder.FolderRole == FolderRole.Attachments;
            }
        }
    }
}
