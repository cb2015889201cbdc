/*
 * Tree node that lists the project's mappings of one MappingType and offers Create and Import
 * commands in its context menu. Its children are mapping nodes, built on first read from the
 * project's live mapping list filtered by type, and matched against the project again when it is
 * reloaded. Create and Import both hold a ProjectLocker while they change the project, and bail
 * out with an error box when the lock fails. After adding a mapping, they set NeedUpdate and
 * invalidate the children. The virtual type, titles and extension let a subclass run the same flow
 * for another kind of mapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using PwdiProject;
using PwdiProjectPresentation.Editors;
using PwdiProjectPresentation.FeatureTracking;
using PwdiProjectPresentation.Messages;
using PwdiProjectPresentation.ProjectPresentation;
using PwdiProjectPresentationDocument;

namespace PwdiProjectPresentation.NodeViewModels
{
    /// <summary>
    /// Fixed node under the project node that lists the project's document to environment
    /// mappings; ProjectMappingsNodeViewModel does the same for project mappings. It has no object
    /// of its own.
    /// </summary>
    public class EnviromentMappingsNodeViewModel : BaseTreeNodeWithCommandsVm
    {
        public EnviromentMappingsNodeViewModel(BaseTreeNodeWithCommandsVm parent, IProjectHolder ph) : base(parent, null, ph)
        {
        }

        public override string Name
        {
            get { return LocalizedStrings.EnviromentMappingsNodeViewModel_Name_Environment_Mappings; }
            // Assignments are ignored, so the name is always the localized text.
            set
            {
            }
        }

        /// <summary>
        /// Used three ways: it filters the project's mappings into children, it is the type given
        /// to created mappings, and import rejects any file whose mapping has a different type.
        /// </summary>
        protected virtual MappingType MappingType
        {
            get { return MappingType.DocMapping; }
        }

        protected virtual string CreateTitle
        {
            get { return LocalizedStrings.EnviromentMappingsNodeViewModel_CreateCmdExecute_Create_Mapping; }
        }

        protected virtual string ImportTitle
        {
            get { return LocalizedStrings.EnviromentMappingsNodeViewModel_ImportCmdExecute_Select_document_mapping; }
        }

        /// <summary>
        /// The extension MappingNodeViewModel exports this kind of mapping with.
        /// </summary>
        protected virtual string Extension
        {
            // Also builds the open dialog filter: string.Format("*.{0}|*.{0}", "docmap") gives
            // "*.docmap|*.docmap".
            get { return "docmap"; }
        }

        private IEnumerable<Mapping> Mappings
        {
            // A deferred query over the project's live collection, so each read sees the current
            // mappings with no caching.
            get { return _ph.ProjectDocument.Project.Mappings.Where(m => m.Type == MappingType); }
        }

        protected override void UpdateContextMenu()
        {
            // The list is replaced on each call rather than appended to, so items from an earlier
            // call do not pile up.
            _contextMenuItems = new List<ContextMenuItem>
            {
                new ContextMenuItem
                {
                    Name = LocalizedStrings.EnviromentMappingsNodeViewModel_UpdateContextMenu_Create___,
                    ItemCommand = new ObservableCommand(CreateCmdCanExecute, CreateCmdExecute, null, CommandId.Create)
                },
                new ContextMenuItem
                {
                    Name = LocalizedStrings.EnviromentMappingsNodeViewModel_UpdateContextMenu_Import___,
                    ItemCommand = new ObservableCommand(ImportCmdCanExecute, ImportCmdExecute, null, CommandId.Import)
                }
            };
            base.UpdateContextMenu();
        }

        public override ObservableCollection<BaseTreeNodeVm> Children
        {
            get
            {
                // Built only on the first read; later reads return the same collection until it is
                // replaced.
                if (_children == null)
                {
                    _children = new ObservableCollection<BaseTreeNodeVm>(Mappings.Select(m => new MappingNodeViewModel(this, m, _ph)));
                }
                return _children;
            }
        }

        /// <summary>
        /// The base rebinds only nodes with an object, so the mapping nodes are reconciled here.
        /// </summary>
        protected override void Project_ProjectReloaded(object sender, ProjectReloadedEventArgs e)
        {
            // If the children were never built there is nothing to match; the next read of
            // Children builds them from the reloaded project.
            if (_children != null)
            {
                UpdateChildren<MappingNodeViewModel, Mapping>(e.Objects, Mappings);
            }
        }

        /// <summary>
        /// The new mapping is edited in the observer's editor, or else named in the rename window,
        /// and is added only when the editor is accepted.
        /// </summary>
        public void CreateCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            using (var locker = new ProjectLocker(_ph.ProjectDocument))
            {
                // A failed lock shows the error and returns before any mapping is made, so the
                // project is untouched.
                if (!locker.Locked)
                {
                    Ump.Provider.MsgBox(LocalizedStrings.BaseTreeNodeWithCommandsVm_RenameCmdExecute_Cannot_lock_project, CreateTitle,
                                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                var mapping = new Mapping { Type = MappingType };
                // Observer is static and shared by all commands; if it is null or gives no editor,
                // a RenameWindow bound to the new mapping is used.
                Window editor = ObservableCommand.Observer?.GetCustomEditor(mapping) ?? new RenameWindow { DataContext = mapping };
                editor.Title = CreateTitle;
                // ShowDialog returns bool?, so cancelling or closing (false or null) drops the new
                // mapping.
                if (editor.ShowDialog() == true)
                {
                    _ph.ProjectDocManager.TrackFeature(FeatureTrackingIds.CreateMapping);
                    _ph.ProjectDocument.Project.Mappings.Add(mapping);
                    // Set only once the mapping is in the project, so a cancelled dialog leaves
                    // NeedUpdate unset.
                    locker.NeedUpdate = true;
                    InvalidateChildren();
                }
            }
        }

        public bool CreateCmdCanExecute(object parameter)
        {
            // Always true, but a non-null answer from ObservableCommand.Observer.CanExecute
            // overrides it.
            return true;
        }

        /// <summary>
        /// Adds a mapping exported by MappingNodeViewModel; the file must hold a mapping of this
        /// node's type that the project does not have yet.
        /// </summary>
        public void ImportCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            {
                var dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Title = ImportTitle,
                    Filter = string.Format("*.{0}|*.{0}", Extension)
                };
                // The file is chosen before the lock is taken, so cancelling the dialog never
                // locks the project.
                if (dialog.ShowDialog() != true)
                    return;

                using (var locker = new ProjectLocker(_ph.ProjectDocument))
                {
                    if (!locker.Locked)
                    {
                        Ump.Provider.MsgBox(LocalizedStrings.EnviromentMappingsNodeViewModel_ImportCmdExecute_Cannot_lock_project,
                                            LocalizedStrings.EnviromentMappingsNodeViewModel_ImportCmdExecute_Import_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    var mapping = ReadMapping(dialog.FileName);
                    // Two cases get the same format error: a file ReadMapping could not read
                    // (null), and a readable mapping whose Type differs from this node's.
                    if (mapping == null || mapping.Type != MappingType)
                    {
                        Ump.Provider.MsgBox(LocalizedStrings.EnviromentMappingsNodeViewModel_ImportCmdExecute_Incorrect_mapping_file_format,
                                            LocalizedStrings.EnviromentMappingsNodeViewModel_ImportCmdExecute_Import_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    var project = _ph.ProjectDocument.Project;
                    // The id check runs over every mapping in the project, not just this node's
                    // type.
                    if (project.Mappings.Any(m => m.Id == mapping.Id))
                    {
                        // The project's name fills the message's format argument.
                        Ump.Provider.MsgBox(string.Format(LocalizedStrings.EnviromentMappingsNodeViewModel_ImportCmdExecute_The_mapping_is_already_exist_in_the_project_, project.Name),
                                            LocalizedStrings.EnviromentMappingsNodeViewModel_ImportCmdExecute_Import_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    project.Mappings.Add(mapping);
                    locker.NeedUpdate = true;
                    InvalidateChildren();
                }
            }
        }

        public bool ImportCmdCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Reads the file Mapping.ToDetachedXml writes; null when it is not such a file.
        /// </summary>
        private static Mapping ReadMapping(string path)
        {
            try
            {
                // Any exception thrown while reading becomes null, which ImportCmdExecute reports
                // as an incorrect file format.
                return Mapping.FromDetachedXml(path);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
