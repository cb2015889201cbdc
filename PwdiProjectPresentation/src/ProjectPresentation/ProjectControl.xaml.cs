/*
 * Code-behind for a control with several tree views (project, areas, components, people). Each
 * tree's selected node is written into its own property on the ProjectBrowserViewModel held as
 * DataContext. A right click focuses the item under the cursor, and a double click runs the node's
 * Open, OpenReadOnly or Edit context-menu command. Folder reordering by drag and drop spans
 * handlers that share fields: mouse down records the start point, item-selected records the item,
 * and mouse move starts DoDragDrop once the pointer has moved more than 10 units. The Drop handler
 * stores the target, and after DoDragDrop returns Move the mouse-move handler calls DropItem.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System;
using System.Linq;
using PwdiProjectPresentation.Messages;
using PwdiProjectPresentation.NodeViewModels;
using PwdiProject;

namespace PwdiProjectPresentation.ProjectPresentation {
    public partial class ProjectControl : UserControl {

        /// <summary>
        /// Left-button press position relative to locationTreeView; MouseMove and DragOver both
        /// measure the 10-unit drag threshold from this point.
        /// </summary>
        private Point _lastMouseDown;
        /// <summary>
        /// Set just before DoDragDrop and read by DragOver and Drop while the drag loop runs inside
        /// that call.
        /// </summary>
        TreeViewItem _draggedItem;
        /// <summary>
        /// Set by the Drop handler during DoDragDrop and read after it returns; it and _draggedItem
        /// are cleared only after a move that reaches DropItem.
        /// </summary>
        TreeViewItem _target = null;
        /// <summary>
        /// Updated by treeView_ItemSelected; both the drag source and the parent used by DropItem
        /// come from here, not from the mouse position.
        /// </summary>
        TreeViewItem _lastSelectedItem;

        public ProjectControl() {
            InitializeComponent();
        }

        /// <summary>
        /// The getter returns null when DataContext is some other type, which is why every
        /// selection handler checks it before writing.
        /// </summary>
        public ProjectBrowserViewModel ProjectBrowserViewModel {
            get { return DataContext as ProjectBrowserViewModel; }
            set { DataContext = value; }
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            var tree = sender as TreeView;
            var vm = tree.SelectedItem as BaseTreeNodeWithCommandsVm;

            if (ProjectBrowserViewModel != null) {
                ProjectBrowserViewModel.SelectedProjectNode = vm;
                // For attachment nodes the selected item is the Attachment itself; otherwise it is
                // vm.Object, or null when the selection is cleared or the node isn't a command
                // node.
                if (vm is AttachmentNodeVm) {
                    ProjectBrowserViewModel.SelectedProjectItem = (vm as AttachmentNodeVm).Attachment;
                } else {
                    ProjectBrowserViewModel.SelectedProjectItem = vm?.Object;
                }
            }
        }
        
        /// <summary>
        /// Same pattern as the project tree, but each tree writes its own property, so selecting in
        /// one tree leaves the others' selections intact.
        /// </summary>
        private void areasTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            BaseTreeNodeWithCommandsVm vm = (sender as TreeView).SelectedItem as BaseTreeNodeWithCommandsVm;
            if (ProjectBrowserViewModel != null) {
                ProjectBrowserViewModel.SelectedAreaItem = vm?.Object;
            }
        }

        private void componentsTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            BaseTreeNodeWithCommandsVm vm = (sender as TreeView).SelectedItem as BaseTreeNodeWithCommandsVm;
            if (ProjectBrowserViewModel != null) {
                ProjectBrowserViewModel.SelectedComponentItem = vm?.Object;
            }
        }

        private void peopleTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            BaseTreeNodeWithCommandsVm vm = (sender as TreeView).SelectedItem as BaseTreeNodeWithCommandsVm;
            if (ProjectBrowserViewModel != null) {
                ProjectBrowserViewModel.SelectedPersonItem = vm?.Object;
            }
        }

        /// <summary>
        /// Focusing the item under the cursor selects it before the context menu opens, and marking
        /// the preview event handled stops further routing of the press.
        /// </summary>
        private void TreeView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            // selection of item
            TreeViewItem treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (treeViewItem != null) {
                treeViewItem.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Stops at the first TreeViewItem, or returns null when it reaches the root or a
        /// non-visual element such as a text Run, because VisualTreeHelper.GetParent accepts only
        /// Visual or Visual3D.
        /// </summary>
        static TreeViewItem VisualUpwardSearch(DependencyObject source) {
            while (source != null && !(source is TreeViewItem) && (source is Visual || source is System.Windows.Media.Media3D.Visual3D))
                source = VisualTreeHelper.GetParent(source);

            return source as TreeViewItem;
        }

        /// <summary>
        /// The element itself counts if it is already a TreeViewItem; the walk returns null when a
        /// parent isn't a UIElement.
        /// </summary>
        private TreeViewItem GetNearestContainer(UIElement element) {
            // Walk up the element tree to the nearest tree view item.
            TreeViewItem container = element as TreeViewItem;
            while ((container == null) && (element != null)) {
                element = VisualTreeHelper.GetParent(element) as UIElement;
                container = element as TreeViewItem;
            }
            return container;
        }

        /// <summary>
        /// Open is preferred, then OpenReadOnly; only when neither exists does a Mapping node fall
        /// back to Edit, and each command runs only if CanExecute accepts the argument.
        /// </summary>
        private void TreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            var vm = (sender as TreeView).SelectedItem as BaseTreeNodeWithCommandsVm;
            if (vm != null) {
                var item = vm.ContextMenuItems.FirstOrDefault(cmi => cmi.ItemCommand != null && cmi.ItemCommand.CommandId == CommandId.Open);
                if (item == null) {
                    item = vm.ContextMenuItems.FirstOrDefault(cmi => cmi.ItemCommand != null && cmi.ItemCommand.CommandId == CommandId.OpenReadOnly);
                }

                if (item != null) {
                    // A node with no Object can still be opened if it is an attachment, with the
                    // Attachment passed as the argument; other object-less nodes do nothing.
                    if (vm.Object == null) {
                        if (vm is AttachmentNodeVm) {
                            Attachment att = (vm as AttachmentNodeVm).Attachment;
                            if (item.ItemCommand.CanExecute(att)) {
                                item.ItemCommand.Execute(att);
                            }
                        }
                        return;
                    } else {
                        if (item.ItemCommand.CanExecute(vm.Object)) {
                            item.ItemCommand.Execute(vm.Object);
                        }
                        return;
                    }
                } else if (vm.Object is Mapping) {
                    //if not Open or OpenReadOnly 
                    //but Mapping under project => Edit it. 
                    var ciEdit = vm.ContextMenuItems.FirstOrDefault(cmi => cmi.ItemCommand!= null && cmi.ItemCommand.CommandId==CommandId.Edit);
                    if (ciEdit != null && ciEdit.ItemCommand.CanExecute(vm.Object)) {
                        ciEdit.ItemCommand.Execute(vm.Object);
                    }
                }
            }
        }

        private void treeView_ItemSelected(object sender, RoutedEventArgs e) {

            // Selected bubbles from the TreeViewItem whose IsSelected became true, so
            // OriginalSource is that item.
            _lastSelectedItem = e.OriginalSource as TreeViewItem;
        }

        private void TreeView_MouseDown(object sender, MouseButtonEventArgs e) {

            // Only left presses move the drag origin, so a right click doesn't disturb it.
            if (e.ChangedButton == MouseButton.Left) {
                _lastMouseDown = e.GetPosition(locationTreeView);
            }
        }


        /// <summary>
        /// Returns the nearest ancestor that is a TreeViewItem or the TreeView, so a top-level item
        /// yields the TreeView itself.
        /// </summary>
        public ItemsControl GetTreeViewItemParent(TreeViewItem item) {
            DependencyObject parent = VisualTreeHelper.GetParent(item);
            while (!(parent is TreeViewItem || parent is TreeView)) {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as ItemsControl;
        }


        private void treeView_MouseMove(object sender, MouseEventArgs e) {
            try {
                if (e.LeftButton == MouseButtonState.Pressed) {
                    Point currentPosition = e.GetPosition(locationTreeView);

                    // Example: start (100,50) and current (105,62) give |dy| = 12 > 10, so a drag
                    // starts; (108,58) gives 8 and 8 and does not.
                    if ((Math.Abs(currentPosition.X - _lastMouseDown.X) > 10.0) || (Math.Abs(currentPosition.Y - _lastMouseDown.Y) > 10.0)) {
                        // A drag starts only when the parent node's object implements
                        // IMovableChildFolders and reports CanMoveChlidFolders; otherwise the
                        // handler returns without dragging.
                        var parent = GetTreeViewItemParent(_lastSelectedItem);
                        if (parent == null) return;
                        var parentNodeVm = parent.DataContext as BaseTreeNodeVm;
                        if (parentNodeVm == null) return;
                        if (!(parentNodeVm.Object is IMovableChildFolders)) return;
                        if (!(parentNodeVm.Object as IMovableChildFolders).CanMoveChlidFolders) return;

                        _draggedItem = _lastSelectedItem;
                        if (_draggedItem != null) {
                            // DoDragDrop blocks until the drop finishes, with DragOver and Drop
                            // running inside it; the returned effect is the one Drop set.
                            DragDropEffects finalDropEffect = System.Windows.DragDrop.DoDragDrop(locationTreeView, _draggedItem, DragDropEffects.Move);
                            if (finalDropEffect == DragDropEffects.Move) {
                                // Checking target is not null and item is dragging(moving)
                                if (_target != null) {
                                    // A Move drop was accepted
                                    if (_draggedItem.DataContext != _target.DataContext) {
                                        DropItem(_draggedItem, _target);
                                        _target = null;
                                        _draggedItem = null;
                                    }
                                }
                            }
                        }
                    }
                }
            } catch (Exception ex) {
            }
        }

        private void treeView_DragOver(object sender, DragEventArgs e) {
            try {
                Point currentPosition = e.GetPosition(locationTreeView);

                // Below the threshold, Effects is left as WPF set it.
                if ((Math.Abs(currentPosition.X - _lastMouseDown.X) > 10.0) || (Math.Abs(currentPosition.Y - _lastMouseDown.Y) > 10.0)) {
                    // Verify that this is a valid drop
                    TreeViewItem item = GetNearestContainer(e.OriginalSource as UIElement);

                    // Move is offered only onto a sibling with the same Parent or onto the dragged
                    // item's parent item, never onto itself. Example: dragging B among A, B, C
                    // under P, dropping on A, C or P gives Move, while dropping on B or a folder
                    // under another parent gives None.
                    if ((item.Parent == _draggedItem.Parent) || (item == _draggedItem.Parent)) {
                        if (_draggedItem != item) {
                            e.Effects = DragDropEffects.Move;
                        } else {
                            e.Effects = DragDropEffects.None;
                        }
                    } else {
                        e.Effects = DragDropEffects.None;
                    }
                }
                // Marked handled so the TreeView doesn't override the Effects computed here.
                e.Handled = true;
            } catch (Exception ex) {
            }
        }

        private void treeView_Drop(object sender, DragEventArgs e) {
            try {
                // Effects starts as None and becomes Move only when both a target container and a
                // dragged item exist; DoDragDrop returns this value to the mouse-move handler.
                e.Effects = DragDropEffects.None;
                e.Handled = true;

                // Verify that this is a valid drop and then store the drop target
                TreeViewItem item = GetNearestContainer(e.OriginalSource as UIElement);
                if (item != null && _draggedItem != null) {
                    _target = item;
                    e.Effects = DragDropEffects.Move;
                }
            } catch (Exception ex) {
            }
        }


        /// <summary>
        /// Reorders a folder among its siblings under a project lock; returns false when the lock,
        /// a view model or the source folder can't be found. The parent is taken from
        /// _lastSelectedItem, not from sourceItem, so it relies on the dragged item being the last
        /// selected one.
        /// </summary>
        private bool DropItem(TreeViewItem sourceItem, TreeViewItem targetItem) {

            var parent = GetTreeViewItemParent(_lastSelectedItem);
            if (parent == null) return false;
            var sourceVm = sourceItem.DataContext as BaseTreeNodeVm;
            if (sourceVm == null) return false;
            var targetVm = targetItem.DataContext as BaseTreeNodeVm;
            if (targetVm == null) return false;

            var parentNodeVm = (parent as TreeViewItem).DataContext as BaseTreeNodeVm;
            if (parentNodeVm == null) return false;

            bool reload = false;
            // The three usings are disposed in reverse order on every exit, including the early
            // returns, so the project lock is released first.
            using (var cmd = new InCommandState(ProjectBrowserViewModel))
            using (new ScopesLogger())
            using (ProjectLocker locker = new ProjectLocker(ProjectBrowserViewModel.ProjectDocument)) {

                // Without the lock a message box is shown and nothing is moved.
                if (!locker.Locked) {
                    Ump.Provider.MsgBox(LocalizedStrings.FolderNodeViewModel_CreateFolderCmdExecute_Cannot_lock_project, LocalizedStrings.FolderNodeViewModel_SynchroniseCmdExecute_Synchonise,
                                        MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                // Model folders are matched to the view models' objects by Id, so the move acts on
                // the project's own folder instances.
                var allFolders = ProjectBrowserViewModel.ProjectDocument.Project.GetAllFolders();
                ProjectFolder sourceFolder = allFolders.FirstOrDefault(f => f.Id == sourceVm.Object.Id);
                if (sourceFolder == null)
                    return false;

                ProjectFolder targetFolder = allFolders.FirstOrDefault(f => f.Id == targetVm.Object.Id);

                IMovableChildFolders parentModel = null;
                // When the parent is the project, targetFolder may be null because the target is
                // not required to be a folder.
                if (parentNodeVm.Object is Project) {
                    parentModel = ProjectBrowserViewModel.ProjectDocument.Project;
                }
                else {

                    parentModel = allFolders.FirstOrDefault(f => f.Id == parentNodeVm.Object.Id);

                    if (targetFolder == null)
                        return false;

                    // Dropping onto the parent node itself passes null as the target instead of
                    // the parent folder.
                    if (parentNodeVm.Object.Id == targetFolder.Id)
                        targetFolder = null;
                }


                // On success NeedUpdate is set on the locker. A project-level move triggers a full
                // reload, while a folder-level move updates only the parent folder's view.
                if (parentModel.MoveChlidFolderBefore(sourceFolder, targetFolder)) {
                    locker.NeedUpdate = true;

                    if (parentNodeVm.Object is Project) {
                        reload = true;
                    }
                    else
                        this.ProjectBrowserViewModel.Update(parentNodeVm.Object as IWithParentFolder);
                }
            }
            // The reload runs after the using block, once the locker, logger scope and command
            // state have been disposed.
            if (reload)
                ProjectBrowserViewModel.ReloadCmdExecute(null);

            return true;
        }
    }
}
