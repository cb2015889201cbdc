/*
 * Shows one attachment as a leaf node in the project tree and reflects its repository mapping in
 * flags. Its context menu offers Open, Reload, Detach and Properties. The parent AttachmentsNodeVm
 * owns the live attachment list. Detach and property edits look the attachment up in that list by
 * Id and change it inside a ProjectLocker write lock. They then clear the parent's cached children
 * or rebuild this node's menu. Preview loads a frozen thumbnail from the item's local file and
 * caches it, and Reload asks again for the item's path with forcing on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using PwdiProject;
using PwdiProjectPresentation.Browsers;
using PwdiProjectPresentation.Editors;
using PwdiProjectPresentation.Messages;
using PwdiProjectPresentation.ProjectPresentation;
using PwdiProjectPresentation.Utils;
using PwdiProjectPresentationDocument;
using System.Windows.Media.Animation;

namespace PwdiProjectPresentation.NodeViewModels
{
    public class AttachmentNodeVm : BaseTreeNodeWithCommandsVm
    {
        /// <summary>
        /// This is replaced by the edited instance after a confirmed Properties dialog, so it may
        /// stop pointing at the object the node was built with.
        /// </summary>
        public Attachment Attachment { get; set; }
        /// <summary>
        /// This is the cache behind Preview. It stays null until a thumbnail is actually obtained,
        /// so every read of Preview retries while it is null.
        /// </summary>
        private BitmapSource _preview;

        /// <summary>
        /// This is null when the base parent is not an AttachmentsNodeVm. EditorDialog and
        /// DetachCmdExecute read its AttachmentSource without checking for null.
        /// </summary>
        private AttachmentsNodeVm Parent { get { return _parent as AttachmentsNodeVm; }}

        public AttachmentNodeVm(BaseTreeNodeWithCommandsVm parent, Attachment attachment, IProjectHolder ph) : base(parent, null, ph)
        {
            Image = "/PwdiProjectPresentation;component/Images/attachment.png";
            Attachment = attachment;
            // At most one mapping flag is set, because the checks form an else-if chain. No flag
            // is set when there is no project item or document, or when the repository type is
            // none of the five listed.
            if (Attachment.ProjectItem != null && Attachment.ProjectItem.Document != null)
            {
                if (Attachment.ProjectItem.Document.Repository.RepositoryType == RepositoryType.DMS)
                    IsPwMapped = true;
                else if (Attachment.ProjectItem.Document.Repository.RepositoryType == RepositoryType.Local)
                    IsLocalMapped = true;
                else if (Attachment.ProjectItem.Document.Repository.RepositoryType == RepositoryType.Rs)
                    IsRsMapped = true;
                else if (Attachment.ProjectItem.Document.Repository.RepositoryType == RepositoryType.A360)
                    IsA360Mapped = true;
                else if (Attachment.ProjectItem.Document.Repository.RepositoryType == RepositoryType.ProjectShare)
                    IsProjectShareMapped = true;
            }
            // The menu is built after the flags because the Open entry's label and command id
            // depend on IsProjectShareMapped.
            UpdateContextMenu();
        }

        public override string Name
        {
            // The display name always comes from the current Attachment. Assignments to Name are
            // discarded, so the name changes only when Attachment itself is replaced.
            get { return Attachment.Name;}
            set
            {
            }
        }

        /// <summary>
        /// Attachments are leaves, so there are no child nodes to expand.
        /// </summary>
        public override ObservableCollection<BaseTreeNodeVm> Children { get {
                return null;
            }
        }

        /// <summary>
        /// The menu is rebuilt in a fixed order: Open, Reload, an optional Detach, any
        /// observer-supplied items, and Properties last.
        /// </summary>
        protected override void UpdateContextMenu()
        {
            _contextMenuItems = new List<ContextMenuItem>
            {
                new ContextMenuItem
                {
                    // For ProjectShare-mapped attachments, the Open entry becomes a read-only open
                    // with CommandId.OpenReadOnly instead of CommandId.Open.
                    Name = IsProjectShareMapped ? LocalizedStrings.ItemNodeViewModel_UpdateContextMenu_Open_as_Read_Only : LocalizedStrings.AttachmentNodeVm_UpdateContextMenu_Open,
                    Parameter = Attachment,
                    ItemCommand = new ObservableCommand(OpenCmdCanExecute, OpenCmdExecute, Object,
                        IsProjectShareMapped ? CommandId.OpenReadOnly : CommandId.Open)
                },
                new ContextMenuItem
                {
                    Name = LocalizedStrings.AttachmentNodeVm_UpdateContextMenu_Reload,
                    Parameter = Attachment,
                    ItemCommand = new ObservableCommand(ReloadCmdCanExecute, ReloadCmdExecute, Object, CommandId.Reload)
                }
            };
      
            // For a non-null attachment, Detach is listed only when its master object is not a
            // ProjectItem, which is the same rule DetachCmdCanExecute applies.
            if (Attachment == null || !(Attachment.MasterObject is ProjectItem))
            {
                _contextMenuItems.Add(new ContextMenuItem
                {
                    Name = LocalizedStrings.AttachmentNodeVm_UpdateContextMenu_Detach,
                    Parameter = Attachment,
                    ItemCommand = new ObservableCommand(DetachCmdCanExecute, DetachCmdExecute, Object, CommandId.Delete)
                });
            }
            // The observer's custom items are inserted here, so they come after Detach and before
            // Properties.
            if (ObservableCommand.Observer != null)
            {
                ObservableCommand.Observer.AddCustomItemsToMenu(Attachment, _contextMenuItems);
            }
            _contextMenuItems.Add(new ContextMenuItem
            {
                Name = LocalizedStrings.AttachmentNodeVm_UpdateContextMenu_Properties___,
                Parameter = Attachment,
                ItemCommand = new ObservableCommand(RenameCmdCanExecute, RenameCmdExecute, Object, CommandId.Rename)
            });
            // This tells bindings that ContextMenuItems changed, because _contextMenuItems was
            // replaced by a new list.
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ContextMenuItems));
        }

        protected override Window EditorDialog
        {
            get
            {
                // Each read builds a new window. It is bound to the instance in the parent's list
                // with the same Id, not to this node's Attachment reference. DataContext is null
                // when no such Id exists.
                return new AttachmentEditorWindow()
                {
                    Title = LocalizedStrings.AttachmentNodeVm_EditorDialog_Attachment_Properties,
                    DataContext = Parent.AttachmentSource.Attachments.FirstOrDefault(a => a.Id == Attachment.Id)
                };
            }
        }

        /// <summary>
        /// The steps are: take the write lock, find the attachment by Id, confirm with the user,
        /// remove it from the owner's list, then notify listeners and reset the parent's cached
        /// children.
        /// </summary>
        public void DetachCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            using (var writeLock = new ProjectLocker(_ph.ProjectDocument)) 
            {
                // When the lock cannot be taken, an error is shown and nothing is changed.
                if (!writeLock.Locked)
                {
                    Ump.Provider.MsgBox(LocalizedStrings.AttachmentNodeVm_DetachCmdExecute_Cannot_lock_project, LocalizedStrings.AttachmentNodeVm_UpdateContextMenu_Detach,
                                MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                var att = Parent.AttachmentSource.Attachments.FirstOrDefault(a => a.Id == Attachment.Id);
                // If the Id is no longer in the parent's list, the method returns without a
                // prompt.
                if (att == null) return;
                var r = Ump.Provider.MsgBox(string.Format(LocalizedStrings.AttachmentNodeVm_DetachCmdExecute_Do_you_want_to_detach_, att.Name), LocalizedStrings.AttachmentNodeVm_UpdateContextMenu_Detach,
                    MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (r == MessageBoxResult.Yes)
                {
                    // NeedUpdate is set only on the confirmed path. The lock-failure, not-found
                    // and "No" paths leave it unset.
                    writeLock.NeedUpdate = true;
                    Parent.AttachmentSource.Attachments.Remove(att);
                    _ph.RaiseCurrentObjectUpdated(null);
                
                    if (_parent != null)
                    {
                        // Clearing the parent's cache makes its Children getter rebuild from the
                        // updated list, so the next read no longer contains this node.
                        _parent._children = null;
                        _parent.OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Children));
                    }
                }
            }
        }

        public virtual Boolean DetachCmdCanExecute(object parameter)
        {
            return (Attachment != null && !(Attachment.MasterObject is ProjectItem));
        }

        public BitmapSource Preview {
            get
            {
                // A thumbnail is attempted only when none is cached and the item has a document.
                // The file must resolve through a non-forced GetLocalPath and exist on disk.
                if (_preview == null &&
                    Attachment.ProjectItem.Document != null)
                {
                    var path = Attachment.ProjectItem.GetLocalPath(false);
                    if (!String.IsNullOrEmpty(path) && File.Exists(path))
                    {
                        // Only a thumbnail is requested, sized to 256 by 256.
                        _preview = ThumbnailExtractor.GetThumbnail(path, 256, 256,
                            ThumbnailOptions.ThumbnailOnly);
                        // Freezing makes the cached bitmap immutable, which lets WPF share it
                        // across threads.
                        if (_preview != null)
                            _preview.Freeze();
                    }
                }
                return _preview;
            }
        }

        public override void RenameCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            using (var writeLock = new ProjectLocker(_ph.ProjectDocument))
            {
                if (!writeLock.Locked)
                {
                    Ump.Provider.MsgBox(LocalizedStrings.AttachmentNodeVm_DetachCmdExecute_Cannot_lock_project, string.Format(LocalizedStrings.AttachmentNodeVm_RenameCmdExecute_Edit_attachment, Attachment.Name),
                                MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // EditorDialog creates a new window on every read, so the instance is kept in a
                // local to read its result after ShowDialog.
                var editor = EditorDialog;
                if (editor.ShowDialog() == true)
                {
                    writeLock.NeedUpdate = true;
                    // After a confirmed edit, the node switches to the dialog's DataContext, which
                    // is the parent-list instance found by Id.
                    Attachment = editor.DataContext as Attachment;
                    _ph.RaiseCurrentObjectUpdated(Attachment);
                    Name = Attachment != null ? Attachment.Name : "";
                    // Raising the change makes bindings re-read Name from the new Attachment,
                    // since the assignment above has no effect of its own.
                    OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Name));
                    // The menu is rebuilt because its items carry the Attachment as their
                    // parameter, and the Open and Detach entries depend on the new object.
                    UpdateContextMenu();
                }
            }
        }

        public override Boolean RenameCmdCanExecute(object parameter)
        {
            return !(Attachment == null);
        }

        public void ReloadCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            {
                if (Attachment == null) return;
                // An attachment without a project item cannot be refreshed. The error message
                // names both the attachment and the project.
                if (Attachment.ProjectItem == null)
                {
                    Ump.Provider.MsgBox(string.Format(LocalizedStrings.AttachmentNodeVm_ReloadCmdExecute_Cannot_find_the_project_item_, Attachment.Name, _ph.ProjectDocument.Project.Name),
                                LocalizedStrings.AttachmentNodeVm_ReloadCmdExecute_Reload_Reference, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                var success = false;
                // ProjectShare items are refreshed through the project document's mapped path. All
                // others count as reloaded when a forced local path resolves to a non-empty
                // string.
                if (Attachment.ProjectItem.IsProjectShareMapped)
                {
                    // For ProjectShare items, success comes from the out flag of GetMappedPath
                    // with forcing on.
                    _ph.ProjectDocument.GetMappedPath(Attachment.ProjectItem, true, out success);
                } else {
                    success = !String.IsNullOrEmpty(Attachment.ProjectItem.GetLocalPath(true));
                }
                // Any failed refresh ends in a single generic error message.
                if (!success)
                {
                    Ump.Provider.MsgBox(LocalizedStrings.CannotUpdateTheDocument,
                                LocalizedStrings.AttachmentNodeVm_ReloadCmdExecute_Reload_Reference, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        public Boolean ReloadCmdCanExecute(object parameter)
        {
            return !(Attachment == null);
        }

        public void OpenCmdExecute(object parameter)
        {

        }

        public Boolean OpenCmdCanExecute(object parameter)
        {
            return true;
        }

        public override string ObjectType
        {
            // This is the runtime type name of the attachment, or null when there is none.
            get { return Attachment == null ? null : Attachment.GetType().Name; }
        }
    }
}
