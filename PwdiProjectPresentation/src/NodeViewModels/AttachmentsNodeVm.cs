/*
 * Groups the attachments of one NamedWithAttachments object under a fixed "References" node. One
 * AttachmentNodeVm child is created per attachment, the first time Children is read. Attach lets
 * the user pick a mapped project item in a browser dialog and complete a new Attachment in an
 * editor dialog. It then adds the attachment to the source's list under a write lock and resets
 * the child cache. When the project reloads or children are updated, AttachmentSource is swapped
 * for the object with the same Id, and the existing menu items are re-pointed at it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using PwdiProject;
using PwdiProjectPresentation.Browsers;
using PwdiProjectPresentation.Editors;
using PwdiProjectPresentation.Messages;
using PwdiProjectPresentation.ProjectPresentation;
using PwdiProjectPresentationDocument;

namespace PwdiProjectPresentation.NodeViewModels
{
    public class AttachmentsNodeVm : BaseTreeNodeWithCommandsVm
    {
        /// <summary>
        /// This is internal so child AttachmentNodeVm instances can find attachments in the shared
        /// list by Id.
        /// </summary>
        internal NamedWithAttachments AttachmentSource { get; set; }

        public AttachmentsNodeVm(BaseTreeNodeWithCommandsVm parent, NamedWithAttachments obj, IProjectHolder ph) : base(parent, null, ph)
        {
            Image = "/PwdiProjectPresentation;component/Images/references.png";
            AttachmentSource = obj;
            // This re-targets the menu items already in _contextMenuItems at the new source and
            // refreshes their enabled state.
            UpdateContextMenuCommandParameter();
        }

        public override string Name
        {
            get { return LocalizedStrings.AttachmentsNodeVm_Name_References;}
            set
            {
            }
        }

        public override string ObjectType
        {
            get { return "Attachments"; }
        }

        /// <summary>
        /// Reload all is always listed. Attach is listed only when neither the source nor the
        /// parent node's object is a ProjectItem. The base method then runs after these entries are
        /// added.
        /// </summary>
        protected override void UpdateContextMenu()
        {
            _contextMenuItems = new List<ContextMenuItem>();

            _contextMenuItems.Add(new ContextMenuItem
            {
                Name = LocalizedStrings.AttachmentsNodeVm_UpdateContextMenu_Reload_all,
                Parameter = AttachmentSource,
                ItemCommand = new ObservableCommand(ReloadAllAttachmentsCmdCanExecute,
                    ReloadAllAttachmentsCmdExecute, AttachmentSource, CommandId.ReloadAll)
            });

            if (!(AttachmentSource is ProjectItem) && !(parent.Object is ProjectItem))
            {
                _contextMenuItems.Add(new ContextMenuItem
                {
                    Name = LocalizedStrings.AttachmentsNodeVm_UpdateContextMenu_Attach___,
                    Parameter = AttachmentSource,
                    ItemCommand = new ObservableCommand(AttachCmdCanExecute, AttachCmdExecute, AttachmentSource, CommandId.Unknown)
                });
            }

            base.UpdateContextMenu();
        }

        public override ObservableCollection<BaseTreeNodeVm> Children
        {
            get
            {
                // The children are built once from the source's list. Attach, and detach in
                // AttachmentNodeVm, set _children to null to force a rebuild on the next read.
                if (_children == null)
                {
                    _children = new ObservableCollection<BaseTreeNodeVm>(AttachmentSource.Attachments.Select(a => new AttachmentNodeVm(this, a, _ph)));
                }
                return _children;
            }
        }

        /// <summary>
        /// If the Id is found, the source becomes the matching object. That is null if the object
        /// is not a NamedWithAttachments. If the Id is absent, the old source is kept, and the
        /// cached children are left as they are.
        /// </summary>
        public override void UpdateChildren(Dictionary<Guid, NamedObject> actualObjects)
        {
            if (AttachmentSource == null) return;
            NamedObject no;
            if (actualObjects.TryGetValue(AttachmentSource.Id, out no))
            {
                AttachmentSource = no as NamedWithAttachments;
            }
        }

        public void ReloadAllAttachmentsCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            {
                foreach (var a in AttachmentSource.Attachments)
                {
                    if (a == null || a.ProjectItem == null) continue;
                    // This uses the same per-repository refresh rule as the single Reload
                    // command. Entries without a project item are skipped, and results are
                    // ignored.
                    if (a.ProjectItem.IsProjectShareMapped)
                    {
                        bool t;
                        _ph.ProjectDocument.GetMappedPath(a.ProjectItem, true, out t);
                    } else {
                        a.ProjectItem.GetLocalPath(true);
                    }
                }
            }
        }

        /// <summary>
        /// The entry stays in the menu for ProjectItem sources but is disabled there.
        /// </summary>
        public virtual Boolean ReloadAllAttachmentsCmdCanExecute(object parameter)
        {
            return (AttachmentSource != null && !(AttachmentSource is ProjectItem));
        }

        /// <summary>
        /// The steps are: take the lock, pick an item, fill in the attachment in the editor, then
        /// add it only if the editor is confirmed.
        /// </summary>
        public void AttachCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            using (var writeLock = new ProjectLocker(_ph.ProjectDocument))
            {
                if (!writeLock.Locked)
                {
                    Ump.Provider.MsgBox(LocalizedStrings.AttachmentNodeVm_DetachCmdExecute_Cannot_lock_project, LocalizedStrings.AttachmentsNodeVm_AttachCmdExecute_Attach,
                                MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                var browser = new ProjectItemsBrowser
                {
                    Title = LocalizedStrings.AttachmentsNodeVm_AttachCmdExecute_Select_item_to_attach,
                    BrowserVm = new BrowserVm { Project = _ph.ProjectDocument.Project, ShowProjectItems = true, OnlyMappedAllowed = true, OnlyItemsSelectable = true }
                };

                if (browser.ShowDialog() == true)
                {
                    var pi = browser.SelectedItem as ProjectItem;
                    // A selection that is not a ProjectItem is ignored without a message.
                    if (pi != null)
                    {
                        // The new attachment is prefilled from the item, with the source as its
                        // master. It is not in the list yet, so cancelling the editor leaves the
                        // project unchanged.
                        var att = new Attachment() { ProjectItem = pi, AttachmentType = pi.Type, MasterObject = AttachmentSource, Name = pi.Name };
                        var editor = new AttachmentEditorWindow { Title = string.Format(LocalizedStrings.AttachmentsNodeVm_AttachCmdExecute_Create_attachment, pi.Name), DataContext = att };
                        if (editor.ShowDialog() == true)
                        {
                            AttachmentSource.Attachments.Add(att);
                            writeLock.NeedUpdate = true;
                            // Resetting the cache and raising Children makes the tree rebuild and
                            // show a node for the new attachment.
                            _children = null;
                            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Children));
                        }
                    }
                }

            }
        }

        public virtual Boolean AttachCmdCanExecute(object parameter)
        {
            return (AttachmentSource != null && !(AttachmentSource is ProjectItem));
        }

        /// <summary>
        /// Separators are skipped. Each other item gets the current source as both its command and
        /// item parameter, and then CanExecuteChanged is raised so enablement is re-checked against
        /// the new source.
        /// </summary>
        private void UpdateContextMenuCommandParameter()
        {
            foreach (var cmi in _contextMenuItems)
            {
                if (cmi.IsSeparator) continue;
                cmi.ItemCommand.Paramater = AttachmentSource;
                cmi.Parameter = AttachmentSource;
                cmi.ItemCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// After a reload, the source is replaced by the reloaded object with the same Id, if one
        /// exists, and the menu parameters are refreshed in either case.
        /// </summary>
        protected override void Project_ProjectReloaded(object sender, ProjectReloadedEventArgs e)
        {
            NamedObject no;
            if (AttachmentSource != null && e.Objects.TryGetValue(AttachmentSource.Id, out no))
            {
                AttachmentSource = no as NamedWithAttachments;
            }
            UpdateContextMenuCommandParameter();
        }
    }
}
