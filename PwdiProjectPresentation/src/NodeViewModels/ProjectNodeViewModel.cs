/*
 * Shows one project as a tree node, builds its context menu and runs the commands behind each menu
 * entry. Every location entry ends in CreateFolder, which receives a folder role and an optional
 * repository. CreateFolder takes the project lock, has the user pick a storage location, shows the
 * folder editor and, if the user accepts, adds the folder to the project and to this node's
 * children. Association, Save As, unlock and delete all go through the shared project holder _ph;
 * association runs later on the WPF dispatcher, and unlock and delete judge the outcome by the
 * HTTP status the server returns. Children, CreateFolder and UpdateChildren all keep the two
 * mapping nodes after every folder node.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using PwdiProject;
using PwdiProjectPresentation.ConnectClient;
using PwdiProjectPresentation.Editors;
using PwdiProjectPresentation.Messages;
using PwdiProjectPresentation.ProjectPresentation;
using PwdiProjectPresentation.ProjectStorage;
using PwdiProjectPresentation.Utils;
using PwdiProjectPresentationDocument;
using PwdiProjectPresentationDms;
using PwdiProjectPresentation.FeatureTracking;
using System.Net;
using System.Windows.Forms;
using System.IO;
using DmsApi;
using DmsApi.Dialogs;
using PwdiProjectPresentation.ProjectShare;

namespace PwdiProjectPresentation.NodeViewModels
{
    /// <summary>
    /// Tree node for one project. Its children are the project's folders followed by the
    /// environment and project mapping nodes, and its context menu offers location creation for
    /// each storage kind plus save, unlock, delete and close.
    /// </summary>
    public class ProjectNodeViewModel : BaseTreeNodeWithCommandsVm
    {
        #region Ctor

        /// <summary>
        /// Only sets the node icon. The parent, the project and the holder are all handed to the
        /// base constructor unchanged.
        /// </summary>
        public ProjectNodeViewModel(BaseTreeNodeWithCommandsVm parent, Project p, IProjectHolder ph)
            : base(parent, p, ph)
        {
            // A WPF pack URI that points to an image resource compiled into this assembly.
            Image = "/PwdiProjectPresentation;component/Images/project.png";
        }

        #endregion

        #region Overrides of BaseTreeNodeWithCommandsVm

        /// <summary>
        /// Replaces _contextMenuItems with a new list on each call, then hands over to the base.
        /// The groups come in this order: folder and location creation, association and Save As,
        /// then unlock and delete for cloud projects only, then Close, then Properties. Every item
        /// passes the node's bound object as its parameter.
        /// </summary>
        protected override void UpdateContextMenu()
        {
            // IsVisible on the cloud sub-items is read from Project.IsAssociatedWithConnect() when
            // the list is built, so a change in association shows only after the menu is rebuilt.
            // Each location parent also has a command of its own. That command passes no
            // repository, while each sub-item names one repository explicitly.
            _contextMenuItems = new List<ContextMenuItem>
                {
                    // First group
                    new ContextMenuItem
                        {
                            // The plain folder entry uses role None, so CreateFolder goes straight
                            // to the editor without a browse step.
                            Name = LocalizedStrings.ProjectNodeViewModel_UpdateContextMenu_Create_Folder___,
                            Parameter = Object,
                            ItemCommand = new ObservableCommand(CreateFolderCmdCanExecute,
                                                                CreateFolderCmdExecute, Object, CommandId.CreateFolder)
                        },
                    new ContextMenuItem
                        {
                            Name = LocalizedStrings.ProjectNodeViewModel_UpdateContextMenu_Create_Working_Folder___,
                            Parameter = Object,
                            ItemCommand = new ObservableCommand(CreateWorkingFolderCmdCanExecute,
                                                                CreateWorkingFolderCmdExecute, Object,
                                                                CommandId.CreateFolder)
                        },
                    new ContextMenuItem
                        {
                            Name = LocalizedStrings.ProjectNodeViewModel_UpdateContextMenu_Add_Content_Location___,
                            Parameter = Object,
                            ItemCommand = new ObservableCommand(CreateContentFolderCmdCanExecute,
                                                                CreateContentFolderCmdExecute, Object, 
                                                                CommandId.CreateFolder),
                            SubItems = new List<ContextMenuItem>
                            {
                                new ContextMenuItem { IsVisible = Project.IsAssociatedWithConnect(), Name = LocalizedStrings.SelectSourceVM_SelectSourceVM_CONNECT,
                                                      Parameter = Object, ItemCommand = new ObservableCommand(CreateShareContentFolderCmdCanExecute,
                                                                                                              CreateShareContentFolderCmdExecute, Object,
                                                                                                              CommandId.CreateFolder)
                                },
                                new ContextMenuItem {Name = LocalizedStrings.SelectSourceVM_SelectSourceVM_ProjectWise,
                                                     Parameter = Object, ItemCommand = new ObservableCommand(CreatePwContentFolderCmdCanExecute,
                                                                                                             CreatePwContentFolderCmdExecute, Object,
                                                                                                             CommandId.CreateFolder)
                                },
                                new ContextMenuItem {Name = LocalizedStrings.FileSystem,
                                                     Parameter = Object, ItemCommand = new ObservableCommand(CreateLocalContentFolderCmdCanExecute,
                                                                                                             CreateLocalContentFolderCmdExecute, Object,
                                                                                                             CommandId.CreateFolder)
                                }
                            }
                        },
                    new ContextMenuItem
                        {
                            Name = LocalizedStrings.ProjectNodeViewModel_UpdateContextMenu_Add_Publish_Location___,
                            Parameter = Object,
                            ItemCommand = new ObservableCommand(CreatePublishFolderCmdCanExecute,
                                                                CreatePublishFolderCmdExecute, Object,
                                                                CommandId.CreateFolder),
                            SubItems = new List<ContextMenuItem>
                            {
                                new ContextMenuItem { IsVisible = Project.IsAssociatedWithConnect(), Name = LocalizedStrings.SelectSourceVM_SelectSourceVM_CONNECT,
                                                      Parameter = Object, ItemCommand = new ObservableCommand(CreateSharePublishFolderCmdCanExecute,
                                                                                                              CreateSharePublishFolderCmdExecute, Object,
                                                                                                              CommandId.CreateFolder)
                                },
                                new ContextMenuItem {Name = LocalizedStrings.SelectSourceVM_SelectSourceVM_ProjectWise,
                                                     Parameter = Object, ItemCommand = new ObservableCommand(CreatePwPublishFolderCmdCanExecute,
                                                                                                             CreatePwPublishFolderCmdExecute, Object,
                                                                                                             CommandId.CreateFolder)
                                },
                                    new ContextMenuItem {Name = LocalizedStrings.FileSystem,
                                                     Parameter = Object, ItemCommand = new ObservableCommand(CreateLocalPublishFolderCmdCanExecute,
                                                                                                             CreateLocalPublishFolderCmdExecute, Object,
                                                                                                             CommandId.CreateFolder)
                                }
                            }
                        },
                    new ContextMenuItem
                        {
                            Name = LocalizedStrings.ProjectNodeViewModel_UpdateContextMenu_Add_Family_Location___,
                            Parameter = Object,
                            ItemCommand = new ObservableCommand(CreateFamilyPublishFolderCmdCanExecute,
                                                                CreateFamilyPublishFolderCmdExecute, Object, 
                                                                CommandId.CreateFolder),
                            SubItems = new List<ContextMenuItem>
                            {
                                new ContextMenuItem {IsVisible = Project.IsAssociatedWithConnect(), Name = LocalizedStrings.SelectSourceVM_SelectSourceVM_CONNECT,
                                                     Parameter = Object, ItemCommand = new ObservableCommand(CreateShareFamilyPublishFolderCmdCanExecute,
                                                                                                             CreateShareFamilyPublishFolderCmdExecute, Object,
                                                                                                             CommandId.CreateFolder)
                                },
                                new ContextMenuItem {Name = LocalizedStrings.SelectSourceVM_SelectSourceVM_ProjectWise,
                                                     Parameter = Object, ItemCommand = new ObservableCommand(CreatePwFamilyPublishFolderCmdCanExecute,
                                                                                                             CreatePwFamilyPublishFolderCmdExecute, Object,
                                                                                                             CommandId.CreateFolder)
                                },
                                new ContextMenuItem {Name = LocalizedStrings.FileSystem,
                                                     Parameter = Object, ItemCommand = new ObservableCommand(CreateLocalFamilyPublishFolderCmdCanExecute,
                                                                                                             CreateLocalFamilyPublishFolderCmdExecute, Object,
                                                                                                             CommandId.CreateFolder)
                                }
                            }
                        },
                    new ContextMenuItem
                        {
                            Name = LocalizedStrings.ProjectNodeViewModel_UpdateContextMenu_Add_eTransmit_Location___,
                            Parameter = Object,
                            ItemCommand = new ObservableCommand(CreateETransmitFolderCmdCanExecute,
                                                                CreateETransmitFolderCmdExecute, Object,
                                                                CommandId.CreateFolder),
                            SubItems = new List<ContextMenuItem>
                            {
                                new ContextMenuItem { IsVisible = Project.IsAssociatedWithConnect(), Name = LocalizedStrings.SelectSourceVM_SelectSourceVM_CONNECT,
                                                      Parameter = Object, ItemCommand = new ObservableCommand(CreateShareETransmitFolderCmdCanExecute,
                                                                                                              CreateShareETransmitFolderCmdExecute, Object,
                                                                                                              CommandId.CreateFolder)
                                },
                                new ContextMenuItem {Name = LocalizedStrings.SelectSourceVM_SelectSourceVM_ProjectWise,
                                                     Parameter = Object, ItemCommand = new ObservableCommand(CreatePwETransmitFolderCmdCanExecute,
                                                                                                             CreatePwETransmitFolderCmdExecute, Object,
                                                                                                             CommandId.CreateFolder)
                                },
                                new ContextMenuItem {Name = LocalizedStrings.FileSystem,
                                                     Parameter = Object, ItemCommand = new ObservableCommand(CreateLocalETransmitFolderCmdCanExecute,
                                                                                                             CreateLocalETransmitFolderCmdExecute, Object,
                                                                                                             CommandId.CreateFolder)
                                }
                            }
                        },
                    ContextMenuItem.Separator,
                    // Second group
                    new ContextMenuItem
                        {
                            Name = LocalizedStrings.ProjectNodeViewModel_UpdateContextMenu_Associate_to_current_document___,
                            Parameter = Object,
                            ItemCommand = new ObservableCommand(AssocToCurrentDocumentCmdCanExecute,
                                                                AssocToCurrentDocumentCmdExecute, Object,
                                                                CommandId.Associate)
                        },
                    new ContextMenuItem
                        {
                            Name = LocalizedStrings.AssociateProject,
                            Parameter = Object,
                            ItemCommand = new ObservableCommand(AssignConnectedProjectCmdCanExecute,
                                                                AssignConnectedProjectCmdExecute, Object,
                                                                CommandId.AssingnConnectedProject)
                        },
                    new ContextMenuItem
                        {
                            Name = LocalizedStrings.ProjectNodeViewModel_UpdateContextMenu_Save_As___,
                            Parameter = Object,
                            ItemCommand = new ObservableCommand(SaveAsCmdCanExecute,
                                                                SaveAsCmdExecute, Object, CommandId.SaveAs)
                        },
                };

            // Unlock and delete apply only to projects held on the cloud server. Other documents
            // never show these items, and their CanExecute checks repeat the same type test.
            if (_ph.ProjectDocument.Document is ProjectShareDocument)
            {
                // The unlock and delete items get their own separated group, placed before Close.
                _contextMenuItems.Add(ContextMenuItem.Separator);
                // This item runs UnlockCmdExecute, which asks the server to release the project
                // lock.
                _contextMenuItems.Add(new ContextMenuItem
                {
                    Name = LocalizedStrings.Unlock,
                    Parameter = Object,
                    ItemCommand = new ObservableCommand(UnlockCmdCanExecute,
                                                                    UnlockCmdExecute, Object, CommandId.Unlock)
                });
                // This item runs DeleteProjectCmdExecute, which removes the server copy and then
                // closes the current project.
                _contextMenuItems.Add(new ContextMenuItem
                {
                    Name = LocalizedStrings.DeleteProject,
                    Parameter = Object,
                    ItemCommand = new ObservableCommand(DeleteProjectCmdCanExecute,
                                                                    DeleteProjectCmdExecute, Object, CommandId.Delete)
                });
            }

            // Close and Properties are appended for every document type, each after its own
            // separator.
            _contextMenuItems.Add(ContextMenuItem.Separator);
            _contextMenuItems.Add(new ContextMenuItem
                {
                    Name = LocalizedStrings.ProjectNodeViewModel_UpdateContextMenu_Close,
                    Parameter = Object,
                    ItemCommand = new ObservableCommand(CloseCmdCanExecute,
                                                        CloseCmdExecute, Object, CommandId.Properties)
                });
            _contextMenuItems.Add(ContextMenuItem.Separator);
            // The properties entry is wired to the RenameCmdCanExecute and RenameCmdExecute pair,
            // which this class does not declare itself.
            _contextMenuItems.Add(new ContextMenuItem
                {
                    Name = LocalizedStrings.ItemNodeViewModel_UpdateContextMenu_Properties___,
                    Parameter = Object,
                    ItemCommand = new ObservableCommand(RenameCmdCanExecute,
                                                        RenameCmdExecute, Object, CommandId.Properties)
                });

            // The base is called only after the list is complete, so whatever it does with
            // _contextMenuItems sees every item, including the optional cloud group.
            base.UpdateContextMenu();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Creates one folder of the given role. Example: CreateLocalPublishFolderCmdExecute passes
        /// Publish and Local, so BrowseLocalCmdExecute runs and the method returns early if
        /// IsMapped is still false. With role None, or with no argument at all, no browse step
        /// runs.
        /// </summary>
        public void CreateFolder(FolderRole role = FolderRole.None, RepositoryType? repositoryWhere = null)
        {
            // The using scopes the logger to the whole method, so it is disposed on every early
            // return as well as on the normal path.
            using (new ScopesLogger())
            {
                // Changes to the project are made only while the project lock is held. When the
                // lock cannot be taken, the user is told and nothing is changed. Setting
                // NeedUpdate after a successful add marks the project to be written back when the
                // locker is disposed.
                using (var projectLocker = new ProjectLocker(_ph.ProjectDocument))
                {
                    // The return below still leaves through the locker's using block, so the
                    // locker is disposed even when locking failed.
                    if (!projectLocker.Locked)
                    {
                        Ump.Provider.MsgBox(LocalizedStrings.ProjectNodeViewModel_CreateFolderCmdExecute_Cannot_lock_project,
                                            LocalizedStrings.ProjectNodeViewModel_CreateFolderCmdExecute_Create_Folder,
                                            MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    // The new folder already knows its role and project, but it is not part of
                    // Project until the dialog is accepted.
                    var folder = new ProjectFolder
                                     {
                                         FolderRole = role,
                                         Project = _ph.ProjectDocument.Project
                                     };
                    // The editor edits this same folder instance. Whatever the browse step and the
                    // dialog set on it is what gets added later.
                    var model = new FolderEditorViewModel
                                    {
                                        Project = _ph.ProjectDocument.Project,
                                        ProjectDocument = _ph.ProjectDocument,
                                        Folder = folder,
                                        ParameterProvider = _ph.ParameterProvider
                                    };

                    // Plain and working folders skip the browse step. Every other role must be
                    // mapped to a storage location first, and cancelling that browse (the mapped
                    // flag stays false) leaves before the editor window opens, so nothing is
                    // added.
                    if (role != FolderRole.None && role != FolderRole.Working)
                    {
                        // With no explicit repository, a content, publish, family or eTransmit
                        // location defaults to ProjectWise when the project document is
                        // ProjectWise-hosted and to the cloud delivery store otherwise. The file
                        // system is only chosen when a caller passes it.
                        var repository = repositoryWhere ??
                                         (_ph.ProjectDocument.IsProjectWiseHosted ? RepositoryType.DMS : RepositoryType.ProjectShare);

                        // Each branch checks the mapped flag that belongs to its own browse
                        // command. A repository value other than these three runs no browse at all
                        // and goes straight to the editor.
                        if (repository == RepositoryType.DMS)
                        {
                            // The browse command is called directly with a null parameter, as a
                            // menu binding would call it.
                            model.BrowsePwCmdExecute(null);
                            if (!model.IsPWMapped)
                                return;
                        }
                        else if (repository == RepositoryType.ProjectShare)
                        {
                            // The cloud browse sets IsProjectShareMapped only when the user
                            // confirms a location.
                            model.BrowseConnectCmdExecute(null);
                            if (!model.IsProjectShareMapped)
                                return;
                        }
                        else if (repository == RepositoryType.Local)
                        {
                            // The local file-system browse reports success through the plain
                            // IsMapped flag.
                            model.BrowseLocalCmdExecute(null);
                            if (!model.IsMapped)
                                return;
                        }
                    }

                    // Working folders get a fixed default name, set before the editor opens so the
                    // user sees it and can still change it.
                    if (role == FolderRole.Working)
                        folder.Name = "Work in progress";

                    // The window takes the prepared model as its DataContext, so any browse result
                    // is already shown when it opens.
                    var window = new FolderEditorWindow
                                     {
                                         Title = LocalizedStrings.ProjectNodeViewModel_CreateFolderCmdExecute_Create_Folder,
                                         DataContext = model
                                     };
                    // ShowDialog is modal, and the project lock taken above stays held for as long
                    // as the dialog is open.
                    var res = window.ShowDialog();

                    // The folder is added to the project and the tree only when the dialog returns
                    // true. Cancel or close leaves the project untouched.
                    if (res.GetValueOrDefault() && res.HasValue)
                    {
                        // The feature is tracked only for accepted creations, and before the
                        // folder is added.
                        _ph.ProjectDocManager.TrackFeature(FeatureTrackingIds.CreateLocation);
                        // The folder joins the project's model here. The tree node is created
                        // right after it.
                        Project.Add(folder);
                        // Inserts before the last two children, which are always the
                        // environment-mappings and project-mappings nodes appended by Children, so
                        // new folders stay above them. This assumes Children has been built; if
                        // _children is still null this line throws.
                        _children.Insert(_children.Count - 2, new FolderNodeViewModel(this, folder, _ph));
                        // Write-back is requested only after both the model and the tree have
                        // changed. The locker's dispose then writes the project.
                        projectLocker.NeedUpdate = true;
                        // Children is raised explicitly because Insert alone changes the
                        // collection, and this also refreshes any binding to the property itself.
                        OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Children));
                    }
                }
            }
        }

        /// <summary>
        /// The parameter is ignored. The defaults give a plain folder with no repository choice.
        /// </summary>
        public void CreateFolderCmdExecute(object parameter)
        {
            CreateFolder();
        }

        /// <summary>
        /// Closing is always allowed. The browser view model performs the close for this node's
        /// project.
        /// </summary>
        public bool CloseCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// A working folder skips the browse step and opens with its fixed default name.
        /// </summary>
        public void CreateWorkingFolderCmdExecute(object parameter)
        {
            CreateFolder(FolderRole.Working);
        }

        public bool CreateWorkingFolderCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// No repository is passed, so the default applies: the DMS repository for a document
        /// hosted there, otherwise the cloud store.
        /// </summary>
        public void CreateContentFolderCmdExecute(object parameter)
        {
            CreateFolder(FolderRole.Content);
        }

        /// <summary>
        /// Every location command is always enabled. Whether the cloud sub-items show depends only
        /// on their IsVisible value, set when the menu is built.
        /// </summary>
        public bool CreateContentFolderCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The content location is mapped through the DMS browse and needs IsPWMapped to be set.
        /// </summary>
        public void CreatePwContentFolderCmdExecute(object parameter)
        {
            CreateFolder(FolderRole.Content, RepositoryType.DMS);
        }

        public bool CreatePwContentFolderCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The content location is mapped through the cloud browse, matching the menu sub-item that
        /// is visible only for associated projects.
        /// </summary>
        public void CreateShareContentFolderCmdExecute(object parameter)
        {
            CreateFolder(FolderRole.Content, RepositoryType.ProjectShare);
        }

        public bool CreateShareContentFolderCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The content location is mapped through the local browse. This is the only route by which
        /// a content location uses the file system.
        /// </summary>
        public void CreateLocalContentFolderCmdExecute(object parameter)
        {
            CreateFolder(FolderRole.Content, RepositoryType.Local);
        }

        public bool CreateLocalContentFolderCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The publish role with no repository, so the default repository choice applies.
        /// </summary>
        public void CreatePublishFolderCmdExecute(object parameter)
        {
            CreateFolder(FolderRole.Publish);
        }

        public bool CreatePublishFolderCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// A publish location stored in the DMS repository.
        /// </summary>
        public void CreatePwPublishFolderCmdExecute(object parameter)
        {
            CreateFolder(FolderRole.Publish, RepositoryType.DMS);
        }

        public bool CreatePwPublishFolderCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// A publish location stored in the cloud store.
        /// </summary>
        public void CreateSharePublishFolderCmdExecute(object parameter)
        {
            CreateFolder(FolderRole.Publish, RepositoryType.ProjectShare);
        }

        public bool CreateSharePublishFolderCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// A publish location on the file system.
        /// </summary>
        public void CreateLocalPublishFolderCmdExecute(object parameter)
        {
            CreateFolder(FolderRole.Publish, RepositoryType.Local);
        }

        public bool CreateLocalPublishFolderCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The family location uses the FamPublish role. Like the other roles except None and
        /// Working, it must be mapped before the editor opens.
        /// </summary>
        public void CreateFamilyPublishFolderCmdExecute(object parameter)
        {
            CreateFolder(FolderRole.FamPublish);
        }

        public bool CreateFamilyPublishFolderCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// A family location stored in the DMS repository.
        /// </summary>
        public void CreatePwFamilyPublishFolderCmdExecute(object parameter)
        {
            CreateFolder(FolderRole.FamPublish, RepositoryType.DMS);
        }

        public bool CreatePwFamilyPublishFolderCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// A family location stored in the cloud store.
        /// </summary>
        public void CreateShareFamilyPublishFolderCmdExecute(object parameter)
        {
            CreateFolder(FolderRole.FamPublish, RepositoryType.ProjectShare);
        }

        public bool CreateShareFamilyPublishFolderCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// A family location on the file system.
        /// </summary>
        public void CreateLocalFamilyPublishFolderCmdExecute(object parameter)
        {
            CreateFolder(FolderRole.FamPublish, RepositoryType.Local);
        }

        public bool CreateLocalFamilyPublishFolderCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The eTransmit location uses the TransmittedForward role.
        /// </summary>
        public void CreateETransmitFolderCmdExecute(object parameter)
        {
            CreateFolder(FolderRole.TransmittedForward);
        }

        public bool CreateETransmitFolderCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// An eTransmit location stored in the DMS repository.
        /// </summary>
        public void CreatePwETransmitFolderCmdExecute(object parameter)
        {
            CreateFolder(FolderRole.TransmittedForward, RepositoryType.DMS);
        }

        public bool CreatePwETransmitFolderCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// An eTransmit location stored in the cloud store.
        /// </summary>
        public void CreateShareETransmitFolderCmdExecute(object parameter)
        {
            CreateFolder(FolderRole.TransmittedForward, RepositoryType.ProjectShare);
        }

        public bool CreateShareETransmitFolderCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// An eTransmit location on the file system.
        /// </summary>
        public void CreateLocalETransmitFolderCmdExecute(object parameter)
        {
            CreateFolder(FolderRole.TransmittedForward, RepositoryType.Local);
        }

        public bool CreateLocalETransmitFolderCmdCanExecute(object parameter)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// The menu parameter is ignored. The project passed on is this node's Project, meaning
        /// Object cast to Project.
        /// </summary>
        public void CloseCmdExecute(object parameter)
        {
            _ph.ProjectBrowserViewModel.CloseCmdExecute(Project);
        }

        /// <summary>
        /// Always enabled, like every other creation command in this class.
        /// </summary>
        public bool CreateFolderCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The node's bound object viewed as a Project. It is null if the object is of another
        /// type.
        /// </summary>
        private Project Project
        {
            get { return Object as Project; }
        }

        public void AssocToCurrentDocumentCmdExecute(object parameter)
        {
        }

        public bool AssocToCurrentDocumentCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Returns as soon as the work is scheduled. The project is chosen and changed later on the
        /// dispatcher, so a caller cannot see the result when this method returns.
        /// </summary>
        public void AssignConnectedProjectCmdExecute(object parameter)
        {
            // This pumps pending Windows Forms messages before any work starts.
            System.Windows.Forms.Application.DoEvents();

            using (new ScopesLogger())
            {
                // The current id and name are passed by ref, so the chooser can start from the
                // existing association and return the new one. They are written to the project
                // only when the chooser returns true.
                string projectId = Project.ConnectProjectId;
                // Both locals are captured by the lambda below. ChooseProject writes the user's
                // choice back into them through ref.
                string projectName = Project.ConnectProjectName;

                // When no WPF Application exists, for example when hosted from Windows Forms,
                // one is created here on the calling thread, whose message loop runs its
                // dispatcher, so the chooser queued below runs.
                var currentApplication = System.Windows.Application.Current == null ? new System.Windows.Application() : System.Windows.Application.Current;

                // Choosing the project is deferred by 200 ms and then queued at ApplicationIdle,
                // so the chooser opens after the context menu has closed and pending messages have
                // been pumped. The DoEvents calls pump Windows Forms messages for the same reason.
                Task.Delay(200).ContinueWith(t =>
                {
                    // The delay's continuation hands the work to the application's dispatcher, so
                    // the chooser, the lock and the property changes all run on that dispatcher's
                    // thread.
                    currentApplication.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
                    {
                        System.Windows.Forms.Application.DoEvents();

                        // When the chooser returns false, no lock is taken and the project keeps
                        // its previous association.
                        if (ConnectClient.ConnectClient.Instance.ChooseProject(LocalizedStrings.SelectProjectToAssociate, 0, ref projectId, ref projectName))
                        {
                            // Here the lock is taken only after the choice is made, so the project
                            // is not locked while the chooser is open.
                            using (var projectLocker = new ProjectLocker(_ph.ProjectDocument))
                            {
                                // The return below ends only the queued action. The association is
                                // left unchanged.
                                if (!projectLocker.Locked)
                                {
                                    Ump.Provider.MsgBox(LocalizedStrings.ProjectNodeViewModel_CreateFolderCmdExecute_Cannot_lock_project,
                                                        LocalizedStrings.AssociateProject,
                                                        MessageBoxButton.OK, MessageBoxImage.Hand);
                                    return;
                                }

                                // Both the id and the name are overwritten together from the
                                // chooser's output.
                                _ph.ProjectDocument.Project.ConnectProjectId = projectId;
                                _ph.ProjectDocument.Project.ConnectProjectName = projectName;
                                projectLocker.NeedUpdate = true;

                                // Failures while notifying listeners are logged, not shown. The
                                // new association is already set on the project at this point and
                                // is not rolled back.
                                try
                                {
                                    // Listeners of the current object are told first, then a
                                    // sign-in status change is raised so that views tied to the
                                    // association refresh.
                                    _ph.RaiseCurrentObjectUpdated(Object);
                                    ConnectClient.ConnectClient.Instance.RaiseSignInStatusChanged(true);
                                }
                                catch
                                {
                                    // Only a fixed text is logged. The caught exception itself is
                                    // not recorded.
                                    Ump.Provider.WriteError("Cannot update connected project", false);
                                }
                            }
                        }
                    }));
                });
            }
        }

        public bool AssignConnectedProjectCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Writes the project under a new name in a DMS location, then opens that copy as a new
        /// project document and selects it.
        /// </summary>
        public void SaveAsCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            {
                // Save As offers only the project format and only server locations: local saving
                // and switching the data source are both turned off.
                var fmt = SaveFormat.FromExtension(".PwdiProj");
                // The only format offered is the one built above, so the user cannot choose
                // another extension.
                var fmts = new List<SaveFormat> { fmt };

                // OriginalDocument is whatever AsDmsDocument returns for the current document. The
                // null check below uses the same call to choose the starting folder.
                var dialog = new SaveDocumentDialog(Dms.Provider)
                                 {
                                     AllowLocal = false,
                                     AllowDSSwitch = false, 
                                     DefaultFormat = fmt,
                                     SaveFormats = fmts,
                                     Name = Project.Name,
                                     OriginalDocument = _ph.ProjectDocument.Document.AsDmsDocument()
                                 };
                // When the current project is a server document, the dialog opens in the same
                // folder. Otherwise the dialog's default folder is used.
                if (_ph.ProjectDocument.Document.AsDmsDocument() != null)
                {
                    // AsDmsDocument is called again here rather than reusing the earlier result.
                    dialog.Folder = _ph.ProjectDocument.Document.AsDmsDocument().Folder;
                }
                // The result is checked against OK and Error only. Any other result, such as a
                // cancel, leaves without doing anything.
                var res = dialog.ShowDialog();
                if (res == DmsDialogResult.OK)
                {
                    // The project is first written to the saved document's path, then reopened
                    // from there as a new project document and selected. The opened project is
                    // renamed to the saved file's name without extension, for example
                    // "Bridge.PwdiProj" becomes "Bridge".
                    _ph.ProjectDocument.Project.SaveAs(dialog.SavedDocument.ApplicationFilePath);
                    // The try covers only the reopening. An exception from the SaveAs write just
                    // above is not caught here.
                    try
                    {
                        // The saved DMS document is wrapped twice, first as a PwProjectDocument
                        // and then as a ProjectDocument, before its project can be loaded.
                        var proj = new ProjectDocument(new PwProjectDocument(dialog.SavedDocument));
                        
                        // The content is loaded from the saved copy before the name is replaced.
                        proj.Project.Load();
                        proj.Project.Name = Path.GetFileNameWithoutExtension(dialog.SavedDocument.ApplicationFilePath);
                        proj.EndUpdate(true);
                        // The new document becomes the selected project in the document manager.
                        _ph.ProjectDocManager.SelectProject(proj);
                    }
                    catch
                    {
                        // Any failure while reopening shows the same message as a dialog error,
                        // although the file may already be written at this point.
                        Ump.Provider.MsgBox(LocalizedStrings.ProjectNodeViewModel_SaveAsCmdExecute_Failed_to_save_the_project, LocalizedStrings.ProjectNodeViewModel_SaveAsCmdExecute_Save_As,
                           MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                else if (res == DmsDialogResult.Error)
                {
                    // Save As reports a dialog error with the same message that a failed reopen
                    // uses.
                    Ump.Provider.MsgBox(LocalizedStrings.ProjectNodeViewModel_SaveAsCmdExecute_Failed_to_save_the_project, LocalizedStrings.ProjectNodeViewModel_SaveAsCmdExecute_Save_As,
                           MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Always enabled, even for documents that are not held in the DMS.
        /// </summary>
        public bool SaveAsCmdCanExecute(object parameter)
        {
            return true;
        }

        #region Overrides of BaseTreeNodeVm

        /// <summary>
        /// Built lazily on first access: one node per project folder, followed by the two mapping
        /// nodes, which must stay last for the insert in CreateFolder to hold.
        /// </summary>
        public override ObservableCollection<BaseTreeNodeVm> Children
        {
            // _children is created once. Later changes come only from CreateFolder and
            // UpdateChildren.
            get
            {
                if (_children == null)
                {
                    _children = new ObservableCollection<BaseTreeNodeVm>();
                    // Folder nodes follow the order of Project.Folders.
                    foreach (var folder in Project.Folders)
                        _children.Add(new FolderNodeViewModel(this, folder, _ph));

                    // The environment mappings node is followed by the project mappings node.
                    // These two stay at the end of the list.
                    _children.Add(new EnviromentMappingsNodeViewModel(this, _ph));
                    _children.Add(new ProjectMappingsNodeViewModel(this, _ph));
                }

                return _children;
            }
        }

        /// <summary>
        /// Only folder nodes are reconciled against the actual objects. The two mapping nodes are
        /// moved back behind the folder nodes that were appended.
        /// </summary>
        public override void UpdateChildren(Dictionary<Guid, NamedObject> actualObjects)
        {
            // The base generic overload reconciles the folder nodes with Project.Folders, using
            // the actual objects keyed by Guid.
            UpdateChildren<FolderNodeViewModel, ProjectFolder>(actualObjects, Project.Folders);
            // ToList takes a snapshot, because Move changes the collection while the loop runs.
            // Example: [F1, Env, Proj, F2] becomes [F1, Proj, F2, Env] after the first move and
            // [F1, F2, Env, Proj] after the second, so the two mapping nodes keep their relative
            // order.
            foreach (var mappings in _children.Where(c => !(c is FolderNodeViewModel)).ToList())
                _children.Move(_children.IndexOf(mappings), _children.Count - 1);
        }

        #endregion

        /// <summary>
        /// Each read builds a new window. The window binds directly to the Project object, and its
        /// title includes the project's name.
        /// </summary>
        protected override Window EditorDialog
        {
            get
            {
                return new ProjectPropertiesWindow
                    {
                        Title = string.Format(LocalizedStrings.ProjectNodeViewModel_EditorDialog_Project___0___Properties,
                                              Project.Name),
                        DataContext = Project
                    };
            }
        }

        /// <summary>
        /// The document path, exposed only while the project document is connected.
        /// </summary>
        public string Moniker
        {
            get
            {
                // Empty when the project document is not connected, so callers get no path for an
                // unconnected project.
                return _ph.ProjectDocument.IsConnected ? _ph.ProjectDocument.DocumentPath : "";
            }
        }
        #region Unlock and Delete Commands

        public bool UnlockCmdCanExecute(object parameter)
        {
            return _ph.ProjectDocument.Document is ProjectShareDocument;
        }

        /// <summary>
        /// The steps are: check the server lock, read the lock details, ask the user to confirm,
        /// send Free, then report the HTTP result.
        /// </summary>
        public void UnlockCmdExecute(object parameter)
        {
            // Only the cloud document type carries lock details. The menu shows this command for
            // that type only.
            var info = _ph.ProjectDocument.Document as ProjectShareDocument;

            // When the server reports no lock, the user is told, and no request to free it is
            // sent.
            if (!info.LockedOnServer)
            {
                Ump.Provider.MsgBox(LocalizedStrings.ProjectNodeViewModel_UnlockCmdExecute_The_project_is_not_locked_, LocalizedStrings.ProjectNodeViewModel_UnlockCmdExecute_Project_unlock,
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            try
            {
                // Without lock details there is nothing to show in the confirmation, so Free is
                // never sent.
                var lockInfo = info.FileInfo;
                if (lockInfo == null)
                {
                    Ump.Provider.MsgBox(LocalizedStrings.ProjectNodeViewModel_UnlockCmdExecute_Failed_to_unlock_the_project_, LocalizedStrings.ProjectNodeViewModel_UnlockCmdExecute_Project_unlock,
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                // The raw timestamp is kept when it cannot be parsed, so the prompt still shows
                // something. When it parses, it is reformatted with the current culture.
                string modifiedTimeStamp = lockInfo.ModifiedTimeStamp;
                DateTime modifiedTime;
                // TryParse uses the current culture. If it fails, the server's raw text is shown
                // as it is.
                if (DateTime.TryParse(lockInfo.ModifiedTimeStamp, out modifiedTime))
                {
                    modifiedTimeStamp = modifiedTime.ToString();
                }

                // The confirmation says whether the lock belongs to the current user or to another
                // user, based on the lock's last modifier.
                if (Ump.Provider.MsgBox(string.Format(LocalizedStrings.ProjectNodeViewModel_UnlockCmdExecute_, _ph.ProjectDocument.Project.ConnectProjectName,
                                        ConnectClient.ConnectClient.Instance.IsCurrentUserId(lockInfo.ModifiedBy) ? LocalizedStrings.You : LocalizedStrings.OtherUser, modifiedTimeStamp), LocalizedStrings.ProjectNodeViewModel_UnlockCmdExecute_Project_unlock,
                                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Only HTTP 200 counts as success. Any other status is turned into a readable
                    // description in the error message.
                    var status = info.Free();
                    // On success, the message shown is the same one used when no lock existed.
                    if (status == HttpStatusCode.OK)
                    {
                        Ump.Provider.MsgBox(LocalizedStrings.ProjectNodeViewModel_UnlockCmdExecute_The_project_is_not_locked_, LocalizedStrings.ProjectNodeViewModel_UnlockCmdExecute_Project_unlock,
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        // The status code and the word for "project" are passed to ErrorUtils,
                        // which adds a readable reason below the fixed failure text.
                        Ump.Provider.MsgBox(LocalizedStrings.ProjectNodeViewModel_UnlockCmdExecute_Failed_to_unlock_the_project_ + "\n" + ErrorUtils.ToErrorDescription(status, LocalizedStrings.ProjectNodeViewModel_UnlockCmdExecute_Project),
                            LocalizedStrings.ProjectNodeViewModel_UnlockCmdExecute_Project_unlock, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            catch
            {
                // The catch covers reading the lock details, the user-id check and the Free call.
                // Each failure ends in the same generic failure message.
                Ump.Provider.MsgBox(LocalizedStrings.ProjectNodeViewModel_UnlockCmdExecute_Failed_to_unlock_the_project_, LocalizedStrings.ProjectNodeViewModel_UnlockCmdExecute_Project_unlock,
                            MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public bool DeleteProjectCmdCanExecute(object parameter)
        {
            return _ph.ProjectDocument.Document is ProjectShareDocument;
        }

        /// <summary>
        /// Checks that the server copy exists, asks the user to confirm with the project's name,
        /// sends the delete and reports by HTTP status.
        /// </summary>
        public void DeleteProjectCmdExecute(object parameter)
        {
            // Delete uses the same cast to the cloud document type as unlock, matching the
            // condition under which the menu item appears.
            var info = _ph.ProjectDocument.Document as ProjectShareDocument;

            // Deleting is refused when the server copy no longer exists.
            if (!info.Exists)
            {
                Ump.Provider.MsgBox(LocalizedStrings.ProjectNodeViewModel_DeleteProjectCmdExecute_The_project_is_not_exist_, LocalizedStrings.ProjectNodeViewModel_DeleteProjectCmdExecute_Delete_project,
                                    MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The confirmation names the project through Project.Name, while the unlock prompt
            // uses ConnectProjectName.
            if (Ump.Provider.MsgBox(string.Format(LocalizedStrings.ProjectNodeViewModel_DeleteProjectCmdExecute_, Project.Name), LocalizedStrings.ProjectNodeViewModel_DeleteProjectCmdExecute_Delete_project,
                                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The project is closed only after the server confirms the delete with 200. On any
                // other status it stays open.
                var status = info.Delete();
                // As with unlock, only status OK counts as success.
                if (status == HttpStatusCode.OK)
                {
                    // The close goes through the document manager's current project rather than
                    // through the browser's close command that the Close entry uses.
                    _ph.ProjectDocManager.CloseCurrentProject();
                    Ump.Provider.MsgBox(LocalizedStrings.ProjectNodeViewModel_DeleteProjectCmdExecute_The_project_is_deleted_, LocalizedStrings.ProjectNodeViewModel_DeleteProjectCmdExecute_Delete_project,
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    // On failure the project stays open, and the message includes the readable
                    // reason for the status.
                    Ump.Provider.MsgBox(LocalizedStrings.ProjectNodeViewModel_DeleteProjectCmdExecute_Failed_to_delete_the_project_ + "\n" + ErrorUtils.ToErrorDescription(status, LocalizedStrings.ProjectNodeViewModel_DeleteProjectCmdExecute_Project),
                                    LocalizedStrings.ProjectNodeViewModel_DeleteProjectCmdExecute_Delete_project, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }
        #endregion
    }
}
