/*
 * View model for one project item in the project tree. Its state comes from the document's
 * repository type: the constructor and UpdateItemView recompute the mapping flags, and
 * UpdateContextMenu rebuilds the menu from the same repository type and the parent folder's role.
 * Excluding an item locks the project and asks the user to confirm. It then asks again if master
 * projects link the item, removes the item from both the project and its parent folder, and makes
 * the parent rebuild its children. Children, the thumbnail preview and the DMS connection text are
 * computed on demand when a binding reads them, and the first two are cached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media.Imaging;
using PwdiProject;
using PwdiProjectPresentation.Editors;
using PwdiProjectPresentation.Messages;
using PwdiProjectPresentation.ProjectPresentation;
using PwdiProjectPresentation.ProjectShare;
using PwdiProjectPresentation.Utils;
using PwdiProjectPresentationDms;

namespace PwdiProjectPresentation.NodeViewModels
{
    ///<summary>
    /// Item node
    ///</summary>
    public class ItemNodeViewModel:BaseTreeNodeWithCommandsVm 
    {
        /// <summary>
        /// Construct Item node
        /// </summary>
        public ItemNodeViewModel(BaseTreeNodeWithCommandsVm parent, ProjectItem item, IProjectHolder ph): 
            base (parent, item, ph)
        {
            // Pack URI of the tree icon resource shared by every item node.
            Image = @"/PwdiProjectPresentation;component/Images/attachment.png";
            // Runs before the version styling so the mapping flags are set as soon as the node is
            // built.
            UpdateMappingState();

            // A non-null Version marks a versioned item, which is drawn in thin italics. The
            // version is appended to the name unless it is "#0", so an item named "Plan" with
            // version "3" shows as "Plan (3)".
            if(Pitem.Version != null)
            {
                FontStyle = FontStyles.Italic;
                FontWeight = FontWeights.Thin;
                if(Pitem.Version != "#0")
                    Name = Name + " (" + Pitem.Version + ")";
            }
        }

        /// <summary>
        /// Clears all five flags, then sets the one matching the repository type and returns at
        /// once, so at most one flag is true. A repository type outside these five leaves every
        /// flag false. With no document the flags are not touched and keep their previous values.
        /// </summary>
        void UpdateMappingState()
        {
            //check which repository the document is stored in
            if(Pitem.Document!= null)
            {
                IsPwMapped = false;
                IsLocalMapped = false;
                IsRsMapped = false;
                IsA360Mapped = false;
                IsProjectShareMapped = false;

                if (Pitem.Document.Repository.RepositoryType == RepositoryType.DMS) { IsPwMapped = true; return;}
                if (Pitem.Document.Repository.RepositoryType == RepositoryType.Local) { IsLocalMapped = true; return;}
                if (Pitem.Document.Repository.RepositoryType == RepositoryType.Rs) { IsRsMapped = true; return;}
                if (Pitem.Document.Repository.RepositoryType == RepositoryType.A360) { IsA360Mapped = true; return; }
                if (Pitem.Document.Repository.RepositoryType == RepositoryType.ProjectShare) { IsProjectShareMapped = true; }
            }
        }

        //overrides -------------

        /// <summary>
        /// Refresh content of item
        /// </summary>
        protected override void UpdateItemView()
        {
            // Re-derives the mapping flags because the item's document or its repository may have
            // changed since the node was built.
            UpdateMappingState();
        }

        /// <summary>
        /// Create context menu
        /// </summary>
        protected override void UpdateContextMenu()
        {
            // Starts a new list on every call, so entries never pile up across refreshes. Order:
            // open entries, create local copy, exclude, show in explorer, document properties,
            // observer items, then Properties last.
            _contextMenuItems = new List<ContextMenuItem>();
            if(Pitem.Document != null)
            {
                // ProjectShare documents get only the read-only open entry, never the plain Open.
                if(Pitem.Document.Repository.RepositoryType != RepositoryType.ProjectShare)
                {
                    // All open-style entries share the same can-execute and execute delegates and
                    // differ only in the CommandId given to ObservableCommand.
                    _contextMenuItems.Add(new ContextMenuItem
                                              {
                                                  Name =
                                                      LocalizedStrings.ItemNodeViewModel_UpdateContextMenu_Open,
                                                  Parameter = Object,
                                                  ItemCommand =
                                                      new ObservableCommand(OpenCmdCanExecute, OpenCmdExecute, Object,
                                                                            CommandId.Open)
                                              });
                }
                // This tests the item's own IsPwMapped, not the flags on this view model, together
                // with the ProjectShare repository type.
                if(Pitem.IsPwMapped || Pitem.Document.Repository.RepositoryType == RepositoryType.ProjectShare )
                {
                    _contextMenuItems.Add( new ContextMenuItem
                                               {
                                                   Name =
                                                       LocalizedStrings.ItemNodeViewModel_UpdateContextMenu_Open_as_Read_Only,
                                                   Parameter = Object,
                                                   ItemCommand =
                                                       new ObservableCommand(OpenCmdCanExecute, OpenCmdExecute, Object,
                                                                             CommandId.OpenReadOnly)
                                               });
                }
            }
            // A local copy is offered only for a local-repository document that sits in a folder
            // whose role is Attachments.
            if (Pitem.ParentFolder.FolderRole == FolderRole.Attachments && Pitem.Document != null && Pitem.Document.Repository.RepositoryType == RepositoryType.Local)
            {
                _contextMenuItems.Add(new ContextMenuItem
                                          {
                                              Name =
                                                  LocalizedStrings.ItemNodeViewModel_UpdateContextMenu_Create_Local_Copy,
                                              Parameter = Object,
                                              ItemCommand =
                                                  new ObservableCommand(OpenCmdCanExecute, OpenCmdExecute, Object, CommandId.CreateLocalCopy)
                                          });
            }                       
            // Exclude is added whether or not the item has a document.
            _contextMenuItems.Add(new ContextMenuItem
            {
                Name = LocalizedStrings.Exclude_item,
                Parameter = Object,
                ItemCommand = new ObservableCommand(DeleteCmdCanExecute, DeleteCmdExecute, Object, CommandId.Delete)
            });
            // Same condition as ShowInExplorerCmdCanExecute, so the entry appears only when the
            // command can run.
            if (Pitem.IsPwMapped || Pitem.IsProjectShareMapped)
            {
                _contextMenuItems.Add(ContextMenuItem.Separator);
                _contextMenuItems.Add(new ContextMenuItem
                                          {
                                              Name =
                                                  LocalizedStrings.
                                                      ItemNodeViewModel_UpdateContextMenu_Show_in_explorer,
                                              Parameter = Object,
                                              ItemCommand =
                                                  new ObservableCommand(ShowInExplorerCmdCanExecute,
                                                                        ShowInExplorerCmdExecute, Object,
                                                                        CommandId.ShowInExplorer)
                                          });
            }
            // The parameter is ignored by that check, so null is enough to decide whether to show
            // the entry.
            if(DocumentPropertiesCmdCanExecute(null))
            {
                _contextMenuItems.Add(ContextMenuItem.Separator);
                _contextMenuItems.Add(new ContextMenuItem
                                          {
                                              Name =
                                                  LocalizedStrings.
                                                      ItemNodeViewModel_UpdateContextMenu_Document_properties___,
                                              Parameter = Object,
                                              ItemCommand =
                                                  new ObservableCommand(DocumentPropertiesCmdCanExecute,
                                                                        DocumentPropertiesCmdExecute, Object,
                                                                        CommandId.Properties)
                                          });
            }

            // The observer hook runs before the final separator and Properties entry, so
            // Properties always stays at the bottom of the menu.
            if (ObservableCommand.Observer != null)
                ObservableCommand.Observer.AddCustomItemsToMenu(Object, _contextMenuItems);

            _contextMenuItems.Add(ContextMenuItem.Separator);
            _contextMenuItems.Add(new ContextMenuItem
            {
                Name = LocalizedStrings.ItemNodeViewModel_UpdateContextMenu_Properties___,
                Parameter = Object,
                ItemCommand = new ObservableCommand(RenameCmdCanExecute, RenameCmdExecute, Object, CommandId.Rename)
            });

            // Tells bindings that ContextMenuItems changed so the rebuilt list is picked up.
            OnPropertyChanged(PropertySupport.ExtractPropertyName<List<ContextMenuItem>>(() => ContextMenuItems));
        }

        /// <summary>
        /// Delete_Item command execute
        /// </summary>
        public override void DeleteCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            {
                // The locker is disposed when this block ends, and it is told to mark the project
                // as updated only when the delete succeeds.
                using (var locker = new ProjectLocker(_ph.ProjectDocument))
                {

                    // Stops with an error when the project cannot be locked, before any
                    // confirmation is shown.
                    if (!locker.Locked)
                    {
                        Ump.Provider.MsgBox(LocalizedStrings.BaseTreeNodeWithCommandsVm_RenameCmdExecute_Cannot_lock_project, LocalizedStrings.Exclude_item,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    if (Object == null)
                    {
                        Ump.Provider.MsgBox(string.Format(LocalizedStrings.BaseTreeNodeWithCommandsVm_RenameCmdExecute_The_object_is_not_found_in_the_project, Name), LocalizedStrings.Exclude_item,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // First confirmation. HandleDeleteThisItem may ask a second time when master
                    // projects link this item, and returns false if the user declines there.
                    if (Ump.Provider.MsgBox(string.Format(LocalizedStrings.BaseTreeNodeWithCommandsVm_DeleteCmdExecute_Do_you_want_to_delete____0____, Object.Name), LocalizedStrings.Exclude_item,
                                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (HandleDeleteThisItem())
                        {
                            // mark project as updated
                            locker.NeedUpdate = true;

                            // Drops this node's own children and refreshes its name from the
                            // object before notifying bindings.
                            if (_children != null) _children.Clear();
                            Name = Object.Name;
                            OnPropertyChanged(PropertySupport.ExtractPropertyName<ObservableCollection<BaseTreeNodeVm>>(() => Children));

                            // Passing null clears the current object, because the deleted item
                            // should no longer be current.
                            _ph.RaiseCurrentObjectUpdated(null);

                            // mark parent as updated
                            if (_parent != null)
                            {
                                // Setting the parent's cache to null makes its Children getter
                                // rebuild the list on next read. The notification makes the tree
                                // read it again. Only the property name is taken from the
                                // expression, so naming this node's Children works for the parent
                                // too.
                                _parent._children = null;
                                _parent.OnPropertyChanged(PropertySupport.ExtractPropertyName<ObservableCollection<BaseTreeNodeVm>>(() => Children));
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Can execute command "Show in explorer"
        /// </summary>
        public bool ShowInExplorerCmdCanExecute(object parameter)
        {
            return Pitem.IsPwMapped || Pitem.IsProjectShareMapped;
        }

        /// <summary>
        /// Command "Show in explorer" execute
        /// </summary>
        public void ShowInExplorerCmdExecute(object parameter)
        {
            try
            {
                // DMS items open through a moniker from the DMS provider, and nothing happens if
                // the provider returns null.
                if (Pitem.Document.Repository.RepositoryType == RepositoryType.DMS)
                {
                    string moniker = Dms.Provider.DocumentInfo.GetMoniker(Pitem.Document.RepositoryId);
                    if (moniker != null)
                        Process.Start(moniker);
                }
                else
                {
                    if (Pitem.Document.Repository.RepositoryType == RepositoryType.ProjectShare)
                    {
                        // The portal URL uses the parent folder's mapped repository folder id when
                        // there is one, and otherwise the document's own parent repository id.
                        string url = ProjectShareAPI.GetPortalFileUrl(Pitem.ParentFolder.Project.ConnectProjectId, Pitem.ParentFolder.MappedRepositoryFolder != null ? Pitem.ParentFolder.MappedRepositoryFolder.RepositoryId : Pitem.Document.ParentRepositoryId, Pitem.Document.RepositoryId);
                        Process.Start(url);
                    }
                    else
                        Process.Start(Pitem.Document.RepositoryPath);
                }
            }
            catch
            {
                // Any exception from the branches above ends here. The message always quotes
                // RepositoryPath, even for DMS or ProjectShare items opened by moniker or URL.
                Ump.Provider.MsgBox(string.Format(LocalizedStrings.CannotOpenLocation, Pitem.Document.RepositoryPath), LocalizedStrings.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Can execute command "Document properties"
        /// </summary>
        public bool DocumentPropertiesCmdCanExecute(object parameter)
        {
            // Only DMS and local documents have a properties dialog, and this check also decides
            // whether the menu entry is shown.
            return Pitem.Document != null && (Pitem.Document.Repository.RepositoryType == RepositoryType.DMS
                                             || Pitem.Document.Repository.RepositoryType == RepositoryType.Local);
        }

        /// <summary>
        /// Command "Document properties" execute
        /// </summary>
        public void DocumentPropertiesCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            {
                if (Pitem.Document.Repository.RepositoryType == RepositoryType.DMS)
                {
                    var result = Dms.Provider.UI.DocumentProperties(Pitem.Document.RepositoryId);
                    // Only the file-not-exists result is reported. Any other dialog result returns
                    // silently.
                    if (DmsApi.DmsDialogResult.DmsCreOpeFileNotExists == result)
                        Ump.Provider.MsgBox(string.Format(LocalizedStrings.ItemNodeViewModel_DocumentPropertiesCmdExecute_The_file_is_not_existing, Pitem.Name), LocalizedStrings.ItemNodeViewModel_DocumentPropertiesCmdExecute_Properties,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (Pitem.Document.Repository.RepositoryType == RepositoryType.Local)
                {
                    // For local documents RepositoryId is used directly as the file-system path
                    // for the shell properties sheet.
                    if (System.IO.File.Exists(Pitem.Document.RepositoryId))
                        Shell32.ShowFileProperties(Pitem.Document.RepositoryId);
                    else
                        Ump.Provider.MsgBox(string.Format(LocalizedStrings.ItemNodeViewModel_DocumentPropertiesCmdExecute_The_file_is_not_existing, Pitem.Name), LocalizedStrings.ItemNodeViewModel_DocumentPropertiesCmdExecute_Properties,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Dialog to use for editting item
        /// </summary>
        /// <returns>Dialog window</returns>
        protected override Window EditorDialog
        {
            get
            {
                // Each read builds a new window whose editor view model is bound to this item and
                // the current project document.
                return new ItemEditorWindow
                           {
                               Title = LocalizedStrings.ItemNodeViewModel_EditorDialog_Item_Properties,
                               DataContext = new ItemEditorViewModel
                                                 {
                                                     ProjectDocument = _ph.ProjectDocument,
                                                     Item = Pitem
                                                 }
                           };
            }
        }

        /// <summary>
        /// Delete item from datamodel
        /// </summary>
        protected override bool HandleDeleteThisItem()
        {
            // Caps how many master project names go into the confirmation text.
            const int maxMasterNamesToShow = 5;

            // Master projects are projects that link this item. If there are none, the item is
            // removed without a second question.
            var masters = _ph.ProjectDocument.Project.GetMasterProjects(new List<ProjectItem> {Pitem});
            if (masters.Count > 0)
            {
                // Aggregate throws on an empty sequence, and the Count check above ensures there
                // is at least one name. With 7 masters A..G it joins the first five as
                // "A\nB\nC\nD\nE" and then appends "...".
                string masterNames = masters.Take(maxMasterNamesToShow).Select(item => item.Name).Aggregate((i, j) => i + "\n" + j);
                masterNames += masters.Count > maxMasterNamesToShow ? "..." : "\n";
                // Wrapping in newlines sets the list apart in the message. Two masters A and B
                // give "\nA\nB\n\n", and seven give "\nA\nB\nC\nD\nE...\n".
                masterNames = "\n" + masterNames + "\n";

                string message = string.Format(LocalizedStrings.ItemNodeViewModel_HandleDeleteThisItem_Selected_to_exclude_item_is_linked_by_project_s_Are_you_sure_you_want_to_exclude_selected_item_anyway, masters.Count, masterNames);
                if (MessageBoxResult.Yes != Ump.Provider.MsgBox(message, LocalizedStrings.ItemNodeViewModel_HandleDeleteThisItem_Exclude_item,
                                        MessageBoxButton.YesNo, MessageBoxImage.Question))
                    return false;
            }

            // Removes the item from the project first, then from its parent folder, so neither
            // still refers to it afterwards.
            _ph.ProjectDocument.Project.Remove(Pitem);
            Pitem.ParentFolder.Remove(Pitem);
            return true;
        }

        ///<summary>
        /// Registered handler for open
        ///</summary>
        public void OpenCmdExecute(Object parameter)
        {

        }

        ///<summary>
        /// Open command status
        ///</summary>
        public bool OpenCmdCanExecute(Object parameter)
        {
            // Always enabled, so every open-style menu entry is clickable whenever it is shown.
            return true;
        }


        /// <summary>
        /// Get children node viewmodels
        /// </summary>
        public override ObservableCollection<BaseTreeNodeVm> Children
        {
            get
            {
                // Built once and cached. It is rebuilt only after the field is reset to null, as
                // the delete path does for the parent node.
                if (_children == null)
                {
                    _children = new ObservableCollection<BaseTreeNodeVm>();

                    // The only possible child is a single attachments node, added when the item
                    // has at least one attachment.
                    if (Pitem.Attachments != null && Pitem.Attachments.Count > 0)
                        _children.Add(new AttachmentsNodeVm(this, Pitem, _ph));
                }

                return _children;
            }
        }

        private BitmapSource _preview;
        public BitmapSource Preview
        {
            get
            {
                // Only a non-null thumbnail is cached. A missing file or a failed extraction is
                // retried on every read.
                if (_preview == null && Pitem.Document != null)
                {
                    // The path is checked for both emptiness and existence before extraction, so a
                    // document with no local file simply has no preview.
                    string path = Pitem.GetLocalPath(false); 
                    if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
                    {
                        // Asks for a 256 by 256 thumbnail only.
                        _preview = ThumbnailExtractor.GetThumbnail(path, 256, 256, ThumbnailOptions.ThumbnailOnly);
                        if (_preview != null)
                            _preview.Freeze();
                    }
                }
                return _preview;
            }
        }

        public string ConnectedUser
        {
            get
            {
                // Non-DMS items and items with no document both return an empty string, not null.
                if (!IsPwItem)
                    return "";
                // The DMS connection is looked up by the document's repository id. An empty string
                // is returned when none is found or it is not logged in, otherwise "user @
                // datasource".
                var connection = Dms.Provider.GetConnectionByDocument(Pitem.Document.RepositoryId);
                if (connection == null || !connection.IsLoggedIn)
                    return "";
                return connection.User + " @ " + connection.Datasource;
            }
        }

        public bool IsPwItem
        {
            get
            {
                // True only for an item whose document lives in a DMS repository.
                if (Pitem.Document == null)
                    return false;
                if (Pitem.Document.Repository.RepositoryType != RepositoryType.DMS)
                    return false;
                return true;
            }
        }


        /// <summary>
        /// Casts the node's underlying object. The result is null when that object is not a
        /// ProjectItem.
        /// </summary>
        private ProjectItem Pitem { get { return Object as ProjectItem; } }
    }
}
