/*
 * Tests ProjectDocument, its locks and its reloads against a fresh datasource of the
 * document-system replacement. Each test builds its own datasource, checks a project in through
 * CheckInProject and opens it with Open. Changes reach the server only in two ways: through a
 * ProjectLocker whose NeedUpdate is set before it is disposed, or through BeginUpdate and
 * EndUpdate. After a change the tests purge the local copy or open the project again, so the
 * assertions read what the server now holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using PwdiProject;
using PwdiProjectPresentation;
using PwdiProjectPresentation.Utils;
using PwdiProjectPresentationDms;
using PwdiProjectPresentationDocument;
using Xunit;
using static Tests.DocumentSystemTestData;

namespace Tests
{
    // Projects kept in the document-system replacement (stubs/DmsApi). Paths that write a message
    // (Ump.Provider), the cloud share, and the mapped local copies (the Windows link API, even in
    // copy mode) cannot run under Mono.
    public class ProjectDocumentTests
    {
        /// <summary>
        /// SetUpEnvironment runs once for the class, before the first test touches the document
        /// system, so every test finds the environment the replacement needs.
        /// </summary>
        static ProjectDocumentTests()
        {
            SetUpEnvironment();
        }

        // Folders: F1 Projects, F2 Models, F3 Models\Sub; logged in.
        static string NewDatasource()
        {
            // Folder 3 names Parent='2', so Sub sits under Models; the synchronisation test relies
            // on this nesting when it expects Models to show a Sub subfolder.
            return DocumentSystemTestData.NewDatasource("<Folder Id='1' Name='Projects'/><Folder Id='2' Name='Models'/><Folder Id='3' Parent='2' Name='Sub'/>");
        }

        // A project "Bridge" with a Wip folder, checked into Projects, with no local copy left.
        static string CheckInProject(string ds, Action<Project> fill = null)
        {
            // Id(ds, "F1") is the value the opened document later reports as its FolderOdmaId. The
            // fill callback runs after Wip is added, so any folders it adds come after Wip.
            var id = DocumentSystemTestData.CheckInProject(Id(ds, "F1"), "Bridge.PwdiProj", p =>
            {
                p.Add(new ProjectFolder { Name = "Wip", FolderRole = FolderRole.Working });
                fill?.Invoke(p);
            });
            // Purging here makes the first Open in each test start from the checked-in project
            // rather than from a copy left behind by the check-in.
            Dms.Provider.Document.Purge(id);
            return id;
        }

        [Fact]
        public void ProjectOpensFromTheDocumentSystemWithItsFolders()
        {
            var ds = NewDatasource();
            var id = CheckInProject(ds);

            var pd = Open(id);

            Assert.Equal("Bridge", pd.Name);
            Assert.Equal(new[] { "Wip" }, Names(pd.Project.Folders));
            // A non-empty LoadedVersion shows that the checked-in file was parsed as a project;
            // ProjectModelTests expects an empty one for files that are not projects.
            Assert.False(string.IsNullOrEmpty(pd.Project.LoadedVersion));
            Assert.True(pd.IsProjectWiseHosted && pd.IsConnected);
            Assert.False(pd.CheckedOut);
            Assert.Equal(id, pd.Document.ID);
            Assert.Equal(Id(ds, "F1"), pd.Document.FolderOdmaId);
            // The path is built from pw:\\, then the datasource name, then the folder name, then
            // the file name.
            Assert.Equal(@"pw:\\" + ds + @"\Projects\Bridge.PwdiProj", pd.DocumentPath);

            var manager = new ProjectDocumentManager();
            var current = new List<ProjectDocument>();
            // Records CurrentProject at every PropertyChanged, so the final assertion sees the
            // whole sequence of current projects.
            manager.PropertyChanged += (s, e) => current.Add(manager.CurrentProject);
            Assert.True(manager.SelectProject(pd));
            // While a ProjectDocumentLocker is held the manager refuses another project:
            // SelectProject returns false and pd stays current.
            using (new ProjectDocumentLocker(manager))
                Assert.False(manager.SelectProject(Open(CheckInProject(NewDatasource()))));
            Assert.Same(pd, manager.CurrentProject);
            manager.CloseCurrentProject();
            // Expects exactly three notifications across selecting, the refused selection and
            // closing, reading null, pd and null in that order.
            Assert.Equal(new[] { null, pd, null }, current);
        }

        [Fact]
        public void LockedChangeIsCheckedInAndASecondReaderSeesItAfterReload()
        {
            var id = CheckInProject(NewDatasource());
            var writer = Open(id);
            var reader = Open(id);
            Dictionary<Guid, NamedObject> reloaded = null;
            // Keeps the Objects map of the reader's reload, so the test can check that the map
            // hands out the very objects the reloaded project now holds.
            reader.ProjectReloaded += (s, e) => reloaded = e.Objects;

            // Creating the locker locks the document. Setting NeedUpdate makes disposal check the
            // change in, and the checks after the block expect the lock to be freed with empty
            // LockDetails.
            using (var locker = new ProjectLocker(writer))
            {
                Assert.True(locker.Locked && writer.Document.Locked);
                writer.Project.Add(new ProjectFolder { Name = "Publish", FolderRole = FolderRole.Publish });
                locker.NeedUpdate = true;
            }
            Assert.False(writer.CheckedOut);
            Assert.Equal("", writer.Document.LockDetails);

            // The reader does not refresh on its own: it still shows only Wip until Reload fetches
            // the version the writer checked in.
            Dms.Provider.Document.Purge(id);
            Assert.Equal(new[] { "Wip" }, Names(reader.Project.Folders));
            Assert.Equal(HttpStatusCode.OK, reader.Reload(false));
            Assert.Equal(new[] { "Wip", "Publish" }, Names(reader.Project.Folders));
            Assert.Same(reader.Project.Folders.Last(), reloaded[reader.Project.Folders.Last().Id]);

            // deleted on the server: a project that has not reached its document yet finds it removed
            var late = Open(id);
            // late was opened before the delete. Afterwards its Document reads as null and Reload
            // reports NotFound.
            Assert.True(Dms.Provider.Document.Delete(id));
            Assert.Null(late.Document);
            Assert.Equal(HttpStatusCode.NotFound, late.Reload(false));
        }

        [Fact]
        public void UpdateEndedWithoutSavingFreesTheLockAndRestoresTheServerCopy()
        {
            var pd = Open(CheckInProject(NewDatasource()));

            // BeginUpdate takes the lock. EndUpdate(false) then drops both the model change and
            // the overwritten application file, unlocks the document and leaves the model with
            // only Wip.
            Assert.Equal(HttpStatusCode.OK, pd.BeginUpdate());
            pd.Project.Add(new ProjectFolder { Name = "Scratch" });
            // Overwrites the checked-out file on disk, so that restoring the server copy has a
            // local edit to undo.
            File.WriteAllText(pd.Document.ApplicationFilePath, "edited locally");
            Assert.Equal(HttpStatusCode.OK, pd.EndUpdate(false));

            Assert.False(pd.CheckedOut);
            Assert.Equal("", pd.Document.LockDetails);
            Assert.Equal(new[] { "Wip" }, Names(pd.Project.Folders));
        }

        [Fact]
        public void ProjectCheckedOutByAnotherUserIsNotLockedNorSaved()
        {
            var ds = NewDatasource();
            var id = CheckInProject(ds);
            // Edits datasource.xml under DMSAPI_ROOT directly, marking the first Document element
            // as locked by another user. The project is opened only after the edit so that it sees
            // the lock.
            var xml = Path.Combine(Environment.GetEnvironmentVariable("DMSAPI_ROOT"), ds, "datasource.xml");
            var data = XDocument.Load(xml);
            data.Root.Element("Document").SetAttributeValue("LockedBy", "bob");
            data.Save(xml);
            var pd = Open(id);

            // The locker cannot take the lock, so Locked is false and setting NeedUpdate saves
            // nothing: a fresh Open still lists only Wip.
            using (var locker = new ProjectLocker(pd))
            {
                Assert.False(locker.Locked);
                pd.Project.Add(new ProjectFolder { Name = "Publish" });
                locker.NeedUpdate = true;
            }

            // BeginUpdate is refused with Forbidden, and LockDetails carries the other user's
            // name.
            Assert.Equal(HttpStatusCode.Forbidden, pd.BeginUpdate());
            Assert.Equal("bob", pd.Document.LockDetails);
            Assert.Equal(new[] { "Wip" }, Names(Open(id).Project.Folders));
        }

        [Fact]
        public void SynchronisingDocumentSystemAndLocalFoldersBringsTheirDocumentsIn()
        {
            var ds = NewDatasource();
            // spec.txt goes into Models (F2) and detail.txt into Models\Sub (F3), giving the bound
            // folder one file at its top and one a level down.
            var spec = CheckIn(Id(ds, "F2"), "spec.txt", "spec");
            var detail = CheckIn(Id(ds, "F3"), "detail.txt", "detail");
            // A unique temporary directory with a.txt at its root and c.txt in subfolder b gives
            // the local side the same shape.
            var local = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(local, "a.txt"), "a");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(local, "b")).FullName, "c.txt"), "c");
            var id = CheckInProject(ds, p =>
            {
                // Models is bound to document-system folder F2 and Local to the temporary
                // directory; PopulateWithBoundContent marks both to be filled from their sources.
                p.Add(new ProjectFolder { Name = "Models", PopulateWithBoundContent = true, MappedRepositoryFolder = Ref(Id(ds, "F2")) });
                p.Add(new ProjectFolder { Name = "Local", PopulateWithBoundContent = true, MappedRepositoryFolder = Ref(local, RepositoryType.Local) });
            });
            // Each synchronisation runs under its own lock on a freshly opened project and saves
            // through NeedUpdate, so the checks reopen the project to see what was checked in.
            Action<ProjectDocument> synchronise = pd =>
            {
                using (var locker = new ProjectLocker(pd))
                {
                    pd.Project.PopulateDmsItems(pd.Project.Folders.Single(f => f.Name == "Models"));
                    pd.Project.PopulateLocalItems(pd.Project.Folders.Single(f => f.Name == "Local"));
                    locker.NeedUpdate = true;
                }
            };

            synchronise(Open(id));
            var project = Open(id).Project;
            var models = project.Folders.Single(f => f.Name == "Models");
            Assert.Equal(new[] { "spec.txt" }, Names(models.Items));
            Assert.Equal(new[] { "Sub" }, Names(models.Folders));
            Assert.Equal(new[] { "detail.txt" }, Names(models.Folders.Single().Items));
            var localFolder = project.Folders.Single(f => f.Name == "Local");
            Assert.Equal(new[] { "a.txt" }, Names(localFolder.Items));
            Assert.Equal(new[] { "c.txt" }, Names(localFolder.Folders.Single().Items));
            // Four items in all: spec.txt, detail.txt, a.txt and c.txt.
            Assert.Equal(4, project.ItemsFlat.Count());
            Dms.Provider.Document.Purge(spec);
            // Reads the item's local path after its local copy was purged and expects the server
            // content.
            Assert.Equal("spec", File.ReadAllText(models.Items.Single().GetLocalPath()));

            // what is gone from the sources leaves the project on the next synchronisation
            Assert.True(Dms.Provider.Document.Delete(detail));
            File.Delete(Path.Combine(local, "a.txt"));
            // With detail deleted on the server and a.txt on disk, this pass must leave two items,
            // spec.txt and c.txt, and empty both Models\Sub and the Local root.
            synchronise(Open(id));
            project = Open(id).Project;
            Assert.Empty(project.Folders.Single(f => f.Name == "Models").Folders.Single().Items);
            Assert.Empty(project.Folders.Single(f => f.Name == "Local").Items);
            Assert.Equal(2, project.ItemsFlat.Count());
        }
    }
}
