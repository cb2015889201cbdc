/*
 * Brings a project's folder tree into line with an outside source (a DMS folder, a ProjectShare
 * folder or a local directory) and finds output items whose attachments point at given documents.
 * Each Populate method walks the source's subfolders, then its documents. It matches existing
 * project entries by repository id, recurses into every subfolder, and creates ProjectFolder or
 * ProjectItem entries for ids it has not seen. Mapped entries whose ids are missing from the
 * source are then removed through DeleteFolders and DeleteItems, which detach them from both the
 * parent folder and the project. Ids are collected during the walk and pruning runs after it, so
 * newly created entries are never pruned in the same pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using DmsApi;
using DmsApi.Storage;
using DmsInterfaces;
using PwdiProject;
using PwdiProjectPresentation.ProjectShare;

namespace PwdiProjectPresentation.Utils
{
    public static class ProjectExtenstions
    {
        /// <summary>
        /// Each item is detached from the folder's collection and from the project, so neither
        /// keeps a stale reference. The ToList snapshot lets callers pass folder.Items itself, even
        /// though Remove changes that collection during the loop.
        /// </summary>
        static bool DeleteItems(this Project project, ProjectFolder projectFolder, IEnumerable<ProjectItem> itemsToDelete)
        {
            bool success = true;
            foreach (var item in itemsToDelete.ToList())
            {
                projectFolder.Remove(item);
                project.Remove(item);
            }

            return success;
        }

        /// <summary>
        /// Works depth first: each folder's subfolders are emptied recursively, then its items,
        /// before the folder itself is considered. Iteration runs over a snapshot, because removing
        /// a folder changes parentFolder.Folders.
        /// </summary>
        static bool DeleteFolders(this Project project, ProjectFolder parentFolder, IEnumerable<ProjectFolder> foldersToDelete)
        {
            bool success = true;
            foreach (var folder in foldersToDelete.ToList())
            {
                bool successSubFolder = project.DeleteFolders(folder, folder.Folders);
                bool successItems = project.DeleteItems(folder, folder.Items);

                // A folder is detached from its parent and from the project only once both its
                // subfolders and its items were deleted. Otherwise it stays in place and the whole
                // call reports false.
                if (successSubFolder && successItems != false)
                {
                    parentFolder.Remove(folder);
                    project.Remove(folder);
                }
                else
                {
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Reconciles projectFolder with the DMS folder that GetFolder returns. Subfolders and
        /// documents are keyed by OdmaId, and the repository path is taken from Moniker. Only
        /// DMS-mapped entries (IsPwMapped) are matched or pruned, so entries with other mappings or
        /// none are left untouched.
        /// </summary>
        public static void PopulateDmsItems(this Project project, ProjectFolder projectFolder)
        {
            var folder = projectFolder.GetFolder();

            //Add folders
            var actualFolderOdmaids = new List<string>();
            // Every OdmaId seen goes into actualFolderOdmaids for the pruning step. For example,
            // existing mapped folders A and B against source subfolders B and C: B is refreshed
            // and recursed into, C is created, and A is deleted.
            foreach (var subfolder in folder.Folders)
            {
                actualFolderOdmaids.Add(subfolder.OdmaId);
                
                // The match is on id, not on name, so a folder renamed in the DMS keeps its
                // project entry. Only RepositoryPath is refreshed, and the project folder keeps
                // its own Name.
                var pwItemsFolder = projectFolder.Folders.FirstOrDefault(f => f.IsPwMapped && f.MappedRepositoryFolder.RepositoryId == subfolder.OdmaId);

                if (pwItemsFolder != null)
                {
                    //If a folder with such odmaid is found, rename it (update path) and use its name
                    pwItemsFolder.MappedRepositoryFolder.RepositoryPath = subfolder.Moniker;
                    project.PopulateDmsItems(pwItemsFolder);
                }
                else
                {
                    //If a folder with such odmaid is not found, compose new one with its name and odmaid
                    var name = subfolder.Name;
                    // The new folder inherits the parent's FolderRole and is marked
                    // PopulateWithBoundContent. It is filled recursively before being attached,
                    // and it is added only to projectFolder, not through project.Add as new items
                    // are.
                    var tmp_subfolder =
                        new ProjectFolder
                        {
                            Name = name,
                            FolderRole = projectFolder.FolderRole,
                            PopulateWithBoundContent = true,
                            ParentFolder = projectFolder,
                            MappedRepositoryFolder = new RepositoryObjectRef
                                                     {

                                                         RepositoryId = subfolder.OdmaId,
                                                         Repository = new Repository { RepositoryType = RepositoryType.DMS },
                                                         RepositoryPath = subfolder.Moniker,
                                                         OriginalName = name
                                                     }
                        };

                    project.PopulateDmsItems(tmp_subfolder);
                    projectFolder.Add(tmp_subfolder);
                }
            }
            // Built after the loop, so folders created above are kept because their ids are in the
            // list. ToList fixes the set before DeleteFolders changes projectFolder.Folders.
            var foldersToDelete =
                projectFolder.Folders
                             .Where(f => f.IsPwMapped && !actualFolderOdmaids.Contains(f.MappedRepositoryFolder.RepositoryId))
                             .ToList();
            if (foldersToDelete.Any())
            {
                project.DeleteFolders(projectFolder, foldersToDelete);
            }

            var actualDocumentOdmaids = new List<string>();
            foreach (var doc in folder.Documents)
            {
                actualDocumentOdmaids.Add(doc.OdmaId);

                // Existing DMS items are matched by OdmaId and get only their RepositoryPath
                // refreshed from the Moniker. Their Name stays as it was.
                var item = projectFolder.Items.FirstOrDefault(i => i.IsPwMapped && i.Document.RepositoryId == doc.OdmaId);

                if (item != null)
                {
                    item.Document.RepositoryPath = doc.Moniker;
                }
                else
                {
                    var name = doc.FileName;
                    var newItem =
                        new ProjectItem
                            {
                                Name = name,
                                ParentFolder = projectFolder,
                                Document = new RepositoryObjectRef
                                           {
                                               RepositoryId = doc.OdmaId,
                                               Repository = new Repository { RepositoryType = RepositoryType.DMS },
                                               RepositoryPath = doc.Moniker,
                                               OriginalName = name
                                           }
                            };
                    // New items are registered with the project as well as the folder, which
                    // mirrors DeleteItems removing them from both.
                    project.Add(newItem);
                    projectFolder.Add(newItem);
                }
            }

            // Items mapped to the DMS whose OdmaId was not listed are deleted. Items with other
            // mappings are never candidates.
            var itemsToDelete =
                projectFolder.Items
                             .Where(i => i.IsPwMapped && !actualDocumentOdmaids.Contains(i.Document.RepositoryId))
                             .ToList();
            if (itemsToDelete.Any())
            {
                project.DeleteItems(projectFolder, itemsToDelete);
            }
        }

        /// <summary>
        /// Does the same reconciliation against the ProjectShare folder from GetShareFolder, keyed
        /// by IdString and limited to IsProjectShareMapped entries. It also fills in
        /// projectFolder's own RepositoryPath from the path of one of its children.
        /// </summary>
        public static void PopulateProjectShareItems(this Project project, ProjectFolder projectFolder)
        {
            var folder = projectFolder.GetShareFolder();

            // In that case nothing is added or pruned, so existing children are left exactly as
            // they are.
            if (folder == null) // means project folder is not mapped with ps (DisplayMessage will be shown in oldest parent)
            {
                return;
            }

            // The folder's own path is set at most once per call. It comes from the first child,
            // subfolders before files, whose Path contains a slash.
            var folderPathPopulated = false;
            //Add folders
            var actualFolderIds = new List<string>();
            foreach (var subfolder in folder.Folders)
            {
                actualFolderIds.Add(subfolder.IdString);

                // The child's path is cut at its last slash. For example, a subfolder at
                // "/Projects/Site/Drawings" sets projectFolder's path to "/Projects/Site". If no
                // child has such a path, the existing path is kept.
                if (!folderPathPopulated && !String.IsNullOrEmpty(subfolder.Path) && -1 != subfolder.Path.LastIndexOf("/"))
                {
                    projectFolder.MappedRepositoryFolder.RepositoryPath = subfolder.Path.Substring(0, subfolder.Path.LastIndexOf("/"));
                    folderPathPopulated = true;
                }

                // Matched on IdString among ProjectShare-mapped folders only. A found folder has
                // its path refreshed and is then recursed into.
                var pwItemsFolder = projectFolder.Folders.FirstOrDefault(f => f.IsProjectShareMapped && f.MappedRepositoryFolder.RepositoryId == subfolder.IdString);

                if (pwItemsFolder != null)
                {
                    //If a folder with such id is found, rename it (update path) and use its name
                    pwItemsFolder.MappedRepositoryFolder.RepositoryPath = subfolder.Path;
                    project.PopulateProjectShareItems(pwItemsFolder);
                }
                else
                {
                    //If a folder with such id is not found, compose new one with its name and id
                    var name = subfolder.Name;
                    var tmp_subfolder =
                        new ProjectFolder
                        {
                            Name = name,
                            FolderRole = projectFolder.FolderRole,
                            PopulateWithBoundContent = true,
                            ParentFolder = projectFolder,
                            MappedRepositoryFolder = new RepositoryObjectRef
                            {

                                RepositoryId = subfolder.IdString,
                                Repository = new Repository { RepositoryType = RepositoryType.ProjectShare },
                                RepositoryPath = subfolder.Path,
                                OriginalName = name
                            }
                        };

                    // ParentRepositoryId is set only when the source reports a parent. Otherwise
                    // this code leaves it unset.
                    if (subfolder.Parent != null)
                    {
                        tmp_subfolder.MappedRepositoryFolder.ParentRepositoryId = subfolder.Parent.IdString;
                    }

                    project.PopulateProjectShareItems(tmp_subfolder);
                    projectFolder.Add(tmp_subfolder);
                }
            }

            // Only ProjectShare-mapped folders whose id was not listed are deleted. Folders with
            // other mappings or none survive.
            var foldersToDelete =
                projectFolder.Folders
                             .Where(f => f.IsProjectShareMapped && !actualFolderIds.Contains(f.MappedRepositoryFolder.RepositoryId))
                             .ToList();
            if (foldersToDelete.Any())
            {
                project.DeleteFolders(projectFolder, foldersToDelete);
            }

            var actualDocumentIds = new List<string>();
            foreach (var doc in folder.Files)
            {
                actualDocumentIds.Add(doc.IdString);

                // Files feed the same path step, so a folder that holds only files still gets its
                // RepositoryPath. Once a subfolder has set the path, files do not change it.
                if (!folderPathPopulated && !String.IsNullOrEmpty(doc.Path) && -1 != doc.Path.LastIndexOf("/"))
                {
                    projectFolder.MappedRepositoryFolder.RepositoryPath = doc.Path.Substring(0, doc.Path.LastIndexOf("/"));
                    folderPathPopulated = true;
                }

                // An existing item is matched by IdString and gets only its RepositoryPath
                // updated. Its name and parent id are not refreshed.
                var item = projectFolder.Items.FirstOrDefault(i => i.IsProjectShareMapped && i.Document.RepositoryId == doc.IdString);

                if (item != null)
                {
                    item.Document.RepositoryPath = doc.Path;
                }
                else
                {
                    var name = doc.Name;
                    var newItem =
                        new ProjectItem
                        {
                            Name = name,
                            ParentFolder = projectFolder,
                            Document = new RepositoryObjectRef
                            {
                                RepositoryId = doc.IdString,
                                Repository = new Repository { RepositoryType = RepositoryType.ProjectShare },
                                RepositoryPath = doc.Path,
                                OriginalName = name
                            }
                        };

                    // The parent id is copied only when the source file reports a parent, as for
                    // new subfolders.
                    if (doc.Parent != null)
                    {
                        newItem.Document.ParentRepositoryId = doc.Parent.IdString;
                    }

                    project.Add(newItem);
                    projectFolder.Add(newItem);
                }
            }
            // ProjectShare-mapped items whose id was absent from folder.Files are removed from the
            // folder and from the project.
            var itemsToDelete =
                projectFolder.Items
                             .Where(i => i.IsProjectShareMapped && !actualDocumentIds.Contains(i.Document.RepositoryId))
                             .ToList();
            if (itemsToDelete.Any())
            {
                project.DeleteItems(projectFolder, itemsToDelete);
            }
        }

        /// <summary>
        /// Reconciles projectFolder with the file-system directory from GetLocalFolder. If that
        /// directory does not exist, nothing is listed and both id lists stay empty. Every
        /// subfolder with a mapping and every item with a Document is then deleted.
        /// </summary>
        public static void PopulateLocalItems(this Project project, ProjectFolder projectFolder)
        {
            var folder = projectFolder.GetLocalFolder();

            //Add folders
            var actualFolderIds = new List<string>();
            if (Directory.Exists(folder))
            {
                foreach (var subfolderPath in Directory.GetDirectories(folder))
                {
                    // On a mapped drive a new entry is stored by its network path, so that form
                    // counts as present and matches too.
                    var networkPath = subfolderPath.GetNetworkPathFromMappedDrivePath();
                    // Both the listed path and its network form count as present. An entry stored
                    // under either one survives pruning.
                    actualFolderIds.Add(subfolderPath);
                    actualFolderIds.Add(networkPath);

                    // Any folder with a mapping is matched, whatever its repository type. The
                    // match is on the path as Directory.GetDirectories returns it, or its network
                    // form.
                    var pwItemsFolder = projectFolder.Folders.FirstOrDefault(f => f.MappedRepositoryFolder != null && (f.MappedRepositoryFolder.RepositoryId == subfolderPath || f.MappedRepositoryFolder.RepositoryId == networkPath));

                    if (pwItemsFolder != null)
                    {
                        //If a folder with such path is found, also update metadata about this folder and use its name
                        project.PopulateLocalItems(pwItemsFolder);
                    }
                    else
                    {
                        //If a folder with such path is not found, compose new one with its name and path
                        var name = Path.GetFileName(subfolderPath);
                        // A new folder stores the network form as both its id and its path, which
                        // is why matching also checks that form.
                        var tmp_subfolder =
                            new ProjectFolder
                            {
                                Name = name,
                                FolderRole = projectFolder.FolderRole,
                                PopulateWithBoundContent = true,
                                ParentFolder = projectFolder,
                                MappedRepositoryFolder = new RepositoryObjectRef
                                                         {

                                                             RepositoryId = networkPath,
                                                             Repository = new Repository { RepositoryType = RepositoryType.Local },
                                                             RepositoryPath = networkPath,
                                                             OriginalName = name
                                                         }
                            };
                        // The new folder is filled recursively from disk before being attached to
                        // projectFolder.
                        project.PopulateLocalItems(tmp_subfolder);
                        projectFolder.Add(tmp_subfolder);
                    }
                }
            }

            // Any folder with a mapping is a candidate here, whatever its repository type. A DMS-
            // or ProjectShare-mapped subfolder is removed unless its id equals one of the local
            // paths.
            var foldersToDelete =
                projectFolder.Folders
                             .Where(f => f.MappedRepositoryFolder != null && !actualFolderIds.Contains(f.MappedRepositoryFolder.RepositoryId))
                             .ToList();
            if (foldersToDelete.Any())
            {
                project.DeleteFolders(projectFolder, foldersToDelete);
            }

            var actualDocumentIds = new List<string>();
            if (Directory.Exists(folder))
            {
                foreach (var docPath in Directory.GetFiles(folder))
                {
                    var networkPath = docPath.GetNetworkPathFromMappedDrivePath();
                    actualDocumentIds.Add(docPath);
                    actualDocumentIds.Add(networkPath);

                    // Any item with a Document is matched, whatever its repository type, on either
                    // path form.
                    var item = projectFolder.Items.FirstOrDefault(i => i.Document != null && (i.Document.RepositoryId == docPath || i.Document.RepositoryId == networkPath));

                    // A matched item is left unchanged; unlike the DMS and ProjectShare walks, no
                    // path is refreshed. Only missing files create items, stored under the network
                    // path.
                    if (item == null)
                    {
                        var name = Path.GetFileName(docPath);
                        var newItem =
                            new ProjectItem
                            {
                                Name = name,
                                ParentFolder = projectFolder,
                                Document = new RepositoryObjectRef
                                           {
                                               RepositoryId = networkPath,
                                               Repository = new Repository { RepositoryType = RepositoryType.Local },
                                               RepositoryPath = networkPath,
                                               OriginalName = name
                                           }
                            };
                        project.Add(newItem);
                        projectFolder.Add(newItem);
                    }
                }
            }

            // Every item with a Document whose id is neither listed form of a file in the
            // directory is deleted, including items mapped to other repository types.
            var itemsToDelete =
                projectFolder.Items
                             .Where(i => i.Document != null && !actualDocumentIds.Contains(i.Document.RepositoryId))
                             .ToList();
            if (itemsToDelete.Any())
            {
                project.DeleteItems(projectFolder, itemsToDelete);
            }
        }

        /// <summary>
        /// Gets the list of items that corresponds the master dataset for this item.
        /// </summary>
        /// <param name="project">The project containing items.</param>
        /// <param name="items">The items to find the masters from.</param>
        /// <returns>The list of items that are the masters.</returns>
        /// <remarks>The master DataSet is a such item (not a folder) that has a reference to provided dataset in its Attachments attribute.</remarks>
        /// <remarks>Other objects can contain this reference (even from different folders)</remarks>
        /// <remarks>In worst performance complexity!!!</remarks>
        public static List<ProjectItem> GetMasterProjects(this Project project, List<ProjectItem> items)
        {
            // Each input item with a Document is checked against every item in project.ItemsFlat.
            // A master must sit in a folder whose role is OutputFolder and have an attachment with
            // the same RepositoryId. Null inputs and inputs without a Document are skipped, and an
            // empty list yields an empty result.
            var resultedItems = new List<ProjectItem>();
            foreach (var item in items.Where(itm => itm != null && itm.Document != null))
            {
                var masterItems = project.ItemsFlat.Where(itm => 
                                itm.ParentFolder != null 
                                && itm.ParentFolder.FolderRole == FolderRole.OutputFolder
                                && itm.Attachments != null 
                                && itm.Attachments.Any(at => at.RepositoryId == item.Document.RepositoryId));

                // Masters from all inputs are collected into one list. A master can be added once
                // for each input it references.
                resultedItems.AddRange(masterItems);
            }

            // Distinct, using ProjectItem's default equality, drops repeats. For example, master M
            // attaching documents D1 and D2, with inputs D1 and D2, is found twice and returned
            // once.
            return resultedItems.Distinct().ToList();
        }
    }
}
