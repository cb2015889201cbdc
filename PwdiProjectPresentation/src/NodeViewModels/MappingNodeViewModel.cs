/*
 * Shows an attribute mapping as a leaf node in the project tree with Export, Edit and Delete
 * commands. Deleting removes the mapping from the project and clears it from every folder that
 * references it. Export writes the mapping as detached XML to a destination the user chooses. The
 * file extension and label depend on the mapping type, and a DMS document returned for the
 * destination is deleted if writing fails or unlocked if it succeeds.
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

namespace PwdiProjectPresentation.NodeViewModels
{
    public class MappingNodeViewModel : BaseTreeNodeWithCommandsVm
    {
        private Mapping Mapping
        {
            // Casts the node's Object, so it yields null when the node wraps something other than
            // a Mapping.
            get { return Object as Mapping; }
        }
        public MappingNodeViewModel(BaseTreeNodeWithCommandsVm parent, Mapping mapping,
            ProjectPresentation.IProjectHolder ph)
            : base(parent, mapping, ph)
        {
            Image = "/PwdiProjectPresentation;component/Images/table.png";
        }

        protected override void UpdateContextMenu()
        {
            _contextMenuItems = new List<ContextMenuItem>
            {
                new ContextMenuItem()
                {
                    Name = LocalizedStrings.MappingNodeViewModel_UpdateContextMenu_Export,
                    Parameter = Object,
                    ItemCommand = new ObservableCommand(ExportCanExecute, ExportCmdExecute, Object, CommandId.Export)
                },
                new ContextMenuItem()
                {
                    Name = LocalizedStrings.MappingNodeViewModel_UpdateContextMenu_Edit___,
                    Parameter = Object,
                    ItemCommand = new ObservableCommand(RenameCmdCanExecute, RenameCmdExecute, Object, CommandId.Edit)
                },
                new ContextMenuItem()
                {
                    Name = LocalizedStrings.MappingNodeViewModel_UpdateContextMenu_Delete,
                    Parameter = Object,
                    ItemCommand = new ObservableCommand(DeleteCmdCanExecute, DeleteCmdExecute, Object, CommandId.Delete)
                }
            };
            // The three entries are placed in the list first, and the base implementation runs
            // afterwards.
            base.UpdateContextMenu();
        }

        protected override bool HandleDeleteThisItem()
        {
            _ph.ProjectDocument.Project.Remove(Mapping);
            // Folders are matched by reference to this mapping. The Where query is lazy, so it is
            // evaluated in the loop after the mapping has already been removed from the project.
            var folders = _ph.ProjectDocument.Project.GetAllFolders().Where(f => f.AttributeMapping == Mapping);
            foreach (var folder in folders)
            {
                folder.AttributeMapping = null;
            }
            return true;
        }

        public void ExportCmdExecute(object parameter)
        {
            using (new ScopesLogger())
            {
                // When the destination picker returns a non-empty attachmentODMA, that DMS
                // document is deleted if the XML write fails and unlocked with true once it
                // succeeds.
                string attachmentODMA;
                var documentPath = DocumentUtils.SelectDocumentDestination(Mapping.Name,
                    Mapping.Type == MappingType.DocMapping ? "docmap" : "projmap",
                    Mapping.Type == MappingType.DocMapping
                        ? LocalizedStrings.MappingNodeViewModel_ExportCmdExecute_Document_mapping 
                        : LocalizedStrings.MappingNodeViewModel_ExportCmdExecute_Project_mapping,
                    out attachmentODMA);
                // An empty path ends the export with nothing written.
                if (string.IsNullOrEmpty(documentPath))
                    return;

                if (!Mapping.ToDetachedXml(documentPath))
                {
                    if (!string.IsNullOrEmpty(attachmentODMA))
                        PwdiProjectPresentationDms.Dms.Provider.Document.Delete(attachmentODMA);
                    return;
                }
                if (!string.IsNullOrEmpty(attachmentODMA))
                    PwdiProjectPresentationDms.Dms.Provider.Document.UnLock(attachmentODMA, true);
            }
        }
        public bool ExportCanExecute(object parameter)
        {
            return true;
        }

        public override ObservableCollection<BaseTreeNodeVm> Children
        {
            get
            {
                // Returns null rather than an empty collection, so a mapping node has no child
                // nodes.
                return null;
            }
        }

        public string MappingTypeName
        {
            get
            {
                if (Mapping.Type == MappingType.DocMapping)
                {
                    return LocalizedStrings.MappingNodeViewModel_MappingTypeName_Document_to_Environment_mapping;
                }
                if (Mapping.Type == MappingType.ProjMapping)
                {
                    return LocalizedStrings.MappingNodeViewModel_MappingTypeName_Project_to_document_mapping;
                }
                // Mapping types other than DocMapping and ProjMapping get an empty name.
                return "";
            }
        }
    }
}
