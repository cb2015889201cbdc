/*
 * Base view model for project tree nodes that carry context menu commands for rename and delete
 * and keep themselves in step with the project document. Each node subscribes to the document's
 * reload event. On reload it replaces its object with the reloaded one that has the same id and
 * retargets its menu commands. It then either clears its children or lets the subclass reconcile
 * them through the generic UpdateChildren helper. Rename and delete both take a project lock first
 * and show an error when the lock fails or the object is gone. Subclasses carry out the delete
 * itself and may supply their own editor dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PwdiProject;
using PwdiProjectPresentation.Editors;
using PwdiProjectPresentation.ProjectPresentation;
using PwdiProjectPresentationDocument;

namespace PwdiProjectPresentation.NodeViewModels
{
    public abstract class BaseTreeNodeWithCommandsVm : BaseTreeNodeVm
    {
        /// <summary>
        /// The base class never assigns this list, yet reload handling and command availability
        /// both iterate it, so a subclass must set it before those run.
        /// </summary>
        protected List<ContextMenuItem> _contextMenuItems;
        protected IProjectHolder _ph;

        /// <summary>
        /// The virtual UpdateContextMenu runs here, before a derived constructor's body, so an
        /// override must cope with fields that body has not yet set.
        /// </summary>
        protected BaseTreeNodeWithCommandsVm(BaseTreeNodeWithCommandsVm parent, NamedObject namedObject, IProjectHolder ph):base(parent, namedObject)
        {
            _ph = ph;
            UpdateContextMenu();
            _ph.ProjectDocument.ProjectReloaded += Project_ProjectReloaded;
        }

        protected BaseTreeNodeWithCommandsVm parent
        {
            get { return _parent as BaseTreeNodeWithCommandsVm; }
        }

        /// <summary>
        /// Walks parent links up to the top. A parent that is not a BaseTreeNodeWithCommandsVm ends
        /// the walk, because the parent property casts with as.
        /// </summary>
        protected BaseTreeNodeWithCommandsVm Root
        {
            get
            {
                BaseTreeNodeWithCommandsVm node = this;
                while (node.parent != null)
                {
                    node = node.parent;
                }
                return node;
            }
        }

        /// <summary>
        /// Lets a registered observer add its own items for the current object, then raises change
        /// notification so bound menus read ContextMenuItems again.
        /// </summary>
        protected virtual void UpdateContextMenu()
        {
            if (ObservableCommand.Observer != null)
            {
                ObservableCommand.Observer.AddCustomItemsToMenu(Object, _contextMenuItems);
            }

            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ContextMenuItems));
        }

        protected virtual void UpdateItemView()
        {

        }

        public void RaiseUpdateContextMenu()
        {
            UpdateContextMenu();
        }

        /// <summary>
        /// Example: if the reload dictionary no longer holds this node's id, Object becomes null
        /// and IsAlive becomes false. The commands then get a null parameter, and loaded children
        /// are cleared.
        /// </summary>
        protected virtual void Project_ProjectReloaded(object sender, ProjectReloadedEventArgs e)
        {
            if (Object != null)
            {
                NamedObject actual;
                // TryGetValue leaves actual null when the id is missing, which is how a removed
                // object shows up.
                e.Objects.TryGetValue(Object.Id, out actual);
                Object = actual;
                IsAlive = Object != null;

                // Separators carry no command, so only the other items are retargeted to the new
                // object.
                foreach (ContextMenuItem item in _contextMenuItems)
                {
                    if (!item.IsSeparator)
                    {
                        item.ItemCommand.Paramater=actual;
                        item.Parameter=actual;
                    }
                }
                
                if (!IsAlive)
                {
                    if (_children != null)
                    {
                        _children.Clear();
                        OnPropertyChanged(PropertySupport.ExtractPropertyName(()=>Children));
                    }
                }
                else
                {
                    // Only a node whose child collection already exists reconciles it; the
                    // subclass override of UpdateChildren does the work.
                    if (_children != null)
                    {
                        UpdateChildren(e.Objects);
                    }

                }
            }
        }

        public virtual List<ContextMenuItem> ContextMenuItems
        {
            get { return _contextMenuItems; }
        }

        /// <summary>
        /// Reconciles children of node type NT against the reloaded objects. NT children whose
        /// object id is missing are removed, and a new NT is created for each real object that has
        /// no node yet. Children of other types are left alone. NT needs a constructor taking this
        /// node, the object and the project holder, in that order.
        /// </summary>
        protected void UpdateChildren<NT, OT>(Dictionary<Guid, NamedObject> actualObjects, IEnumerable<OT> realObjects)
           where NT: BaseTreeNodeWithCommandsVm
           where OT: NamedObject
        {
            List<BaseTreeNodeWithCommandsVm> delTpList = new List<BaseTreeNodeWithCommandsVm>();
            Dictionary<Guid, NT> lstActual = new Dictionary<Guid, NT>();
            foreach (BaseTreeNodeVm node in _children)
            {
                NT ptNode = node as NT;
                if (ptNode != null)
                {
                    if (!actualObjects.ContainsKey(ptNode.Object.Id))
                    {
                        delTpList.Add(ptNode);
                    }
                    else
                    {
                        // Two existing NT children with the same object id would make this Add
                        // throw.
                        lstActual.Add(ptNode.Object.Id, ptNode);
                    }
                }
            }

            foreach (OT item in realObjects)
            {
                if (!lstActual.ContainsKey(item.Id))
                {
                    NT ptNode = (Activator.CreateInstance(typeof (NT), new object[] { this, item, _ph }) as NT);
                    _children.Add(ptNode);
                }
            }

            // Removals are collected first and applied after the loops, because _children cannot
            // be changed while the first loop enumerates it.
            foreach (BaseTreeNodeWithCommandsVm treeViewModel in delTpList)
            {
                _children.Remove(treeViewModel);    
            }
        }

        public virtual void UpdateChildren(Dictionary<Guid, NamedObject> actualObjects)
        {
        }

        /// <summary>
        /// An editor from the observer for the current object takes precedence; otherwise a rename
        /// window bound to the object is used.
        /// </summary>
        protected virtual Window EditorDialog
        {
            get
            {
                Window wnd = ObservableCommand.Observer?.GetCustomEditor(Object);
                if (wnd != null)
                {
                    return wnd;
                }
                
                return new RenameWindow {DataContext = Object};
            }
        }

        /// <summary>
        /// Edits under a project lock. If the dialog returns true, the lock is flagged as needing
        /// an update and the node name is refreshed from the object. The holder, the menu and the
        /// item view are then told of the change, and so is the project browser when the object has
        /// a parent folder.
        /// </summary>
        public virtual void RenameCmdExecute(object parameter)
        {
            using (var logger = new ScopesLogger())
            {
                using (ProjectLocker pl = new ProjectLocker(_ph.ProjectDocument))
                {
                    if (!pl.Locked)
                    {
                        Messages.Ump.Provider.MsgBox(
                            LocalizedStrings.BaseTreeNodeWithCommandsVm_RenameCmdExecute_Cannot_lock_project,
                            LocalizedStrings.BaseTreeNodeWithCommandsVm_RenameCmdExecute_Edit, MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        return;
                    }

                    if (Object == null)
                    {
                        Messages.Ump.Provider.MsgBox(
                            string.Format(LocalizedStrings.BaseTreeNodeWithCommandsVm_RenameCmdExecute_The_object_is_not_found_in_the_project, Name),
                            LocalizedStrings.BaseTreeNodeWithCommandsVm_RenameCmdExecute_Edit, MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        return;
                    }

                    Window wnd = EditorDialog;

                    // A dialog closed without a true result, including a null result, leaves
                    // everything unchanged.
                    if (wnd.ShowDialog().GetValueOrDefault())
                    {
                        pl.NeedUpdate = true;
                        Name = Object.Name; 
                        _ph.RaiseCurrentObjectUpdated(Object);
                        UpdateContextMenu();
                        UpdateItemView();

                        if (Object is IWithParentFolder)
                        {
                            _ph.ProjectBrowserViewModel.Update((IWithParentFolder)Object);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enabled whenever a parameter is passed; the node's own object is not checked here.
        /// </summary>
        public virtual bool RenameCmdCanExecute(object parameter)
        {
            return parameter != null;
        }

        /// <summary>
        /// Asks for confirmation, then hands the work to HandleDeleteThisItem. Only a true result
        /// flags the lock for update, clears children and notifies the holder and the parent.
        /// </summary>
        public virtual void DeleteCmdExecute(object parameter)
        {
            using (var logger = new ScopesLogger())
            {
                using (ProjectLocker pl = new ProjectLocker(_ph.ProjectDocument))
                {
                    if (!pl.Locked)
                    {
                        Messages.Ump.Provider.MsgBox(
                            LocalizedStrings.BaseTreeNodeWithCommandsVm_RenameCmdExecute_Cannot_lock_project,
                            LocalizedStrings.BaseTreeNodeWithCommandsVm_DeleteCmdExecute_Delete, MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        return;
                    }

                    if (Object == null)
                    {
                        Messages.Ump.Provider.MsgBox(
                            string.Format(LocalizedStrings.BaseTreeNodeWithCommandsVm_RenameCmdExecute_The_object_is_not_found_in_the_project, Name),
                            LocalizedStrings.BaseTreeNodeWithCommandsVm_DeleteCmdExecute_Delete, MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        return;
                    }

                    if (Messages.Ump.Provider.MsgBox(
                            string.Format(LocalizedStrings.BaseTreeNodeWithCommandsVm_DeleteCmdExecute_Do_you_want_to_delete____0____,
                                          Object.Name), LocalizedStrings.BaseTreeNodeWithCommandsVm_DeleteCmdExecute_Delete,
                            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (HandleDeleteThisItem())
                        {
                            pl.NeedUpdate = true;
                            if (_children != null)
                            {
                                _children.Clear(); 
                            }

                            Name = Object.Name;
                            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Children));
                            _ph.RaiseCurrentObjectUpdated(Object);
                            if (_parent != null)
                            {
                                // The parent's whole child collection is dropped instead of
                                // removing only this node, and the notification tells bindings to
                                // read Children again.
                                parent._children = null;
                                _parent.OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Children));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The default refuses deletion, so a confirmed delete changes nothing unless a subclass
        /// overrides this and returns true.
        /// </summary>
        protected virtual bool HandleDeleteThisItem()
        {
            return false;
        }

        public virtual bool DeleteCmdCanExecute(object parameter)
        {
            return parameter != null;
        }

        public virtual string ObjectType
        {
            get { return Object == null ? null : Object.GetType().Name; }
        }

        /// <summary>
        /// Raises CanExecuteChanged on every command of this node, and recursively on loaded
        /// children, so bound menu items re-query their availability.
        /// </summary>
        public void UpdateCommandsAvailability()
        {
            ContextMenuItems.Where(itm => itm.ItemCommand != null).ToList().ForEach(itm => itm.ItemCommand.RaiseCanExecuteChanged());
            if (_children != null)
            {
                foreach (BaseTreeNodeWithCommandsVm node in _children)
                {
                    node.UpdateCommandsAvailability();
                }
            }
        }
    }
}
