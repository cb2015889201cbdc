/*
 * Replays the project tree's folder and item commands directly on the model, under a
 * ProjectLocker. Each test checks a project into a fresh datasource and opens it. It then reaches
 * the object a node would show through Bind, so that once the lock reloads the project the
 * commands act on the reloaded object of the same Id. After the lock is released, the project is
 * opened again to see what was checked in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PwdiProject;
using PwdiProjectPresentation;
using PwdiProjectPresentation.Utils;
using PwdiProjectPresentationDocument;
using Xunit;
using static Tests.DocumentSystemTestData;

namespace Tests
{
    // The project tree's folder and item commands, done on the model under the project lock as the
    // node view models do them. The nodes themselves name WPF types (fonts, windows, message boxes),
    // so they cannot be created under Mono; a node holds the object it shows and, when the lock
    // reloads the project, takes the new object of the same Id from ProjectReloaded (Bind below).
    public class ProjectTreeTests
    {
        static ProjectTreeTests()
        {
            SetUpEnvironment();
        }

        // A project "Bridge" checked into a new datasource of the document-system replacement.
        static string CheckInProject(Action<Project> fill)
        {
            // Each call creates a new datasource with a single Projects folder, so the tests share
            // no server state.
            return DocumentSystemTestData.CheckInProject(Id(NewDatasource("<Folder Id='1' Name='Projects'/>"), "F1"), "Bridge.PwdiProj", fill);
        }

        // What BaseTreeNodeWithCommandsVm.Project_ProjectReloaded does for a node's object.
        static Func<T> Bind<T>(ProjectDocument pd, T shown) where T : NamedObject
        {
            // current starts as the object passed in and is replaced at every ProjectReloaded. If
            // the reloaded map lacks the Id, or holds an object of another type, current becomes
            // null.
            var current = shown;
            pd.ProjectReloaded += (s, e) =>
            {
                NamedObject actual;
                e.Objects.TryGetValue(shown.Id, out actual);
                current = actual as T;
            };
            // Callers must call the returned function each time rather than keep its result, since
            // the object behind it changes on reload.
            return () => current;
        }

        [Fact]
        public void FolderNodeCreatesASubfolderAndAnItemThatAreCheckedIn()
        {
            var id = CheckInProject(p => p.Add(new ProjectFolder { Name = "Wip", FolderRole = FolderRole.Working }));
            var pd = Open(id);
            // wip() is called only inside the lock block, so it yields the folder of the reloaded
            // project if the lock reloaded it.
            var wip = Bind(pd, pd.Project.Folders.Single());

            using (var locker = new ProjectLocker(pd))
            {
                Assert.True(locker.Locked);
                // FolderNodeViewModel.CreateFolderCmdExecute and CreateItemCmdExecute after the editor's OK
                wip().Add(new ProjectFolder { Name = "Sketches", Project = pd.Project });
                // The item gets its parent folder, then is added both to the folder and to the
                // project's list; the saved project must show the same object in both places.
                var item = new ProjectItem { Name = "plan.dwg", ParentFolder = wip(), Document = Ref("doc-1") };
                wip().Add(item);
                pd.Project.Add(item);
                locker.NeedUpdate = true;
            }

            var saved = Open(id).Project;
            var folder = saved.Folders.Single();
            Assert.Equal(new[] { "Sketches" }, Names(folder.Folders));
            Assert.Equal(new[] { "plan.dwg" }, Names(folder.Items));
            Assert.Same(folder.Items.Single(), saved.ItemsFlat.Single());
            Assert.Same(saved, folder.Folders.Single().Project);
        }

        [Fact]
        public void ExcludedItemLeavesItsFolderAndTheProjectAndItsLinkingMasterIsNamed()
        {
            ProjectItem input = null, master = null;
            // input and master are captured outside the callback so that their Ids, which survive
            // check-in and reopening, can find the loaded copies.
            var id = CheckInProject(p =>
            {
                var wip = new ProjectFolder { Name = "Wip" };
                var output = new ProjectFolder { Name = "Out", FolderRole = FolderRole.OutputFolder };
                p.Add(wip);
                p.Add(output);
                input = new ProjectItem { Name = "a.dwg", Document = Ref("doc-a") };
                master = new ProjectItem { Name = "sheet.pdf", Document = Ref("doc-s") };
                // The attachment makes sheet.pdf a master of a.dwg, which GetMasterProjects
                // reports when a.dwg is about to be removed.
                master.Attachments.Add(new Attachment { Name = "a", ProjectItem = input, MasterObject = master });
                foreach (var i in new[] { input, new ProjectItem { Name = "b.dwg", Document = Ref("doc-b") } })
                {
                    wip.Add(i);
                    p.Add(i);
                }
                output.Add(master);
                p.Add(master);
            });
            var pd = Open(id);
            var item = Bind(pd, pd.Project.ItemsFlat.First(i => i.Id == input.Id));

            using (var locker = new ProjectLocker(pd))
            {
                // ItemNodeViewModel.HandleDeleteThisItem: the masters linking the item are named in the warning
                Assert.Equal(new[] { master.Id }, pd.Project.GetMasterProjects(new List<ProjectItem> { item() }).Select(i => i.Id));
                // The item leaves both the project's list and its parent folder. The saved master
                // keeps its attachment, but the attachment's ProjectItem comes back null.
                pd.Project.Remove(item());
                item().ParentFolder.Remove(item());
                locker.NeedUpdate = true;
            }

            var saved = Open(id).Project;
            Assert.Equal(new[] { "b.dwg" }, Names(saved.Folders.First().Items));
            Assert.Equal(new[] { "b.dwg", "sheet.pdf" }, Names(saved.ItemsFlat));
            Assert.Null(saved.ItemsFlat.Last().Attachments.Single().ProjectItem);
        }

        [Fact]
        public void DeletedFolderTakesItsSubfoldersAndTheirItemsOutOfTheProject()
        {
            ProjectFolder doomed = null;
            var id = CheckInProject(p =>
            {
                var wip = new ProjectFolder { Name = "Wip" };
                doomed = new ProjectFolder { Name = "Old" };
                var inner = new ProjectFolder { Name = "Inner" };
                p.Add(wip);
                wip.Add(doomed);
                doomed.Add(inner);
                // n steps through the three folders in turn: Wip gets item0 with doc0, Old gets
                // item1 with doc1, and Inner gets item2 with doc2.
                var n = 0;
                foreach (var f in new[] { wip, doomed, inner })
                {
                    var i = new ProjectItem { Name = "item" + n, Document = Ref("doc" + n++) };
                    f.Add(i);
                    p.Add(i);
                }
            });
            var pd = Open(id);
            var node = Bind(pd, pd.Project.GetAllFolders().Single(f => f.Id == doomed.Id));

            using (var locker = new ProjectLocker(pd))
            {
                // FolderNodeViewModel.HandleDeleteThisItem, no item being linked
                var folder = node();
                var allFolders = new List<ProjectFolder>();
                var allItems = new List<ProjectItem>();
                // Fills the lists with what lies below the folder. Items, then subfolders, then
                // the folder itself are removed from the project before the folder is detached
                // from its parent.
                folder.CollectChildren(allFolders, allItems);
                Assert.Empty(pd.Project.GetMasterProjects(allItems));
                foreach (var item in allItems)
                    pd.Project.Remove(item);
                foreach (var f in allFolders)
                    pd.Project.Remove(f);
                pd.Project.Remove(folder);
                folder.ParentFolder.Remove(folder);
                locker.NeedUpdate = true;
            }

            var saved = Open(id).Project;
            // Only Wip and item0 remain, so the items of both Old and Inner have left the
            // project's list.
            Assert.Equal(new[] { "Wip" }, Names(saved.GetAllFolders()));
            Assert.Equal(new[] { "item0" }, Names(saved.ItemsFlat));
            Assert.Equal(new[] { "item0" }, Names(saved.Folders.Single().Items));
        }
    }
}
