/*
 * Tests the project browser's models on datasources that each test makes fresh in the
 * document-system replacement. Each datasource has the folders Projects F1, Templates F2 and
 * Standards F3, with title.dwg checked into F3. The tests check that the recent list persists to a
 * string collection, that a project created from a template keeps the template's folders, the
 * create dialog's standards-copy rules, and how the folder editor filters mappings by role and
 * binds folder content.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using DmsApi;
using DmsApi.Storage;
using PwdiProject;
using PwdiProjectPresentation;
using PwdiProjectPresentation.Editors;
using PwdiProjectPresentation.ProjectPresentation;
using PwdiProjectPresentation.ProjectStorage;
using PwdiProjectPresentationDms;
using PwdiProjectPresentationDocument;
using Xunit;
using static Tests.DocumentSystemTestData;

namespace Tests
{
    // The project browser over the document-system replacement (stubs/DmsApi). The browser's view
    // model, its windows and every path that writes a message (Ump.Provider) name WPF types, so under
    // Mono these tests take the recent list, the settings, the create-project dialog's model and the
    // folder editor's model, and replay the creation steps of ProjectBrowserViewModel.NewCmdExecute.
    public class ProjectBrowserTests
    {
        /// <summary>
        /// Runs before this class's first test, so DMSAPI_ROOT is set before NewDatasource reads
        /// it.
        /// </summary>
        static ProjectBrowserTests()
        {
            SetUpEnvironment();
        }

        // Folders: F1 Projects, F2 Templates, F3 Standards (with one document); logged in.
        static string NewDatasource()
        {
            var ds = DocumentSystemTestData.NewDatasource("<Folder Id='1' Name='Projects'/><Folder Id='2' Name='Templates'/><Folder Id='3' Name='Standards'/>");
            // The folder editor test expects this one document as F3's bound content.
            CheckIn(Id(ds, "F3"), "title.dwg", "title");
            return ds;
        }

        [Fact]
        public void RecentListKeepsTheLatestFirstWithinTheSizeFromSettingsAndPersistsIt()
        {
            var ds = NewDatasource();
            var docs = new[] { "A", "B", "C", "D" }.Select(n => new PwProjectDocument(DmsDocument.FromOdmaid(Dms.Provider,
                CheckInProject(Id(ds, "F1"), n + ".PwdiProj", p => { })))).ToList();
            var settings = new SettingsViewModel();
            settings.SelectedRecentListSize = 3;
            // stored while the size was 5
            var stored = new StringCollection { "p1;projects/Old.PwdiProj", "p2;projects/Old2.PwdiProj", "p3;projects/Old3.PwdiProj", "p4;projects/Old4.PwdiProj", "p5;projects/Old5.PwdiProj" };
            // Entries are read in stored order, and a name comes from the path's file part, so
            // "p1;projects/Old.PwdiProj" shows as Old.PwdiProj.
            var list = new RecentListViewModel(null, () => stored);
            Assert.Equal("Old.PwdiProj", list.Items.First().Name);

            list.AddProjectDocument(docs[0]);
            // Adding rewrites the stored entries as id;moniker;name and trims them to the size of
            // 3, which drops Old3 to Old5.
            Assert.Equal(new[] { "A.PwdiProj", "Old.PwdiProj", "Old2.PwdiProj" }, stored.Cast<string>().Select(e => e.Split(';')[2]));
            docs.ForEach(list.AddProjectDocument);
            list.AddProjectDocument(docs[1]);

            // Adding A, B, C and D leaves D, C, B; adding B again moves it to the front with no
            // duplicate, giving B, D, C.
            Assert.Equal(new[] { "B.PwdiProj", "D.PwdiProj", "C.PwdiProj" }, list.Items.Select(i => i.Name));
            Assert.Equal(docs[1].ID + ";" + docs[1].Moniker + ";B.PwdiProj", stored[0]);
            Assert.True(list.Items[0].IsProjectWise);
            list.RemoveProjectItem(list.Items[1]);
            // A new list built from the same collection shows that the removal was persisted.
            Assert.Equal(new[] { "B.PwdiProj", "C.PwdiProj" },
                new RecentListViewModel(null, () => stored).Items.Select(i => i.Name));
            // The settings outlive this test, so the size is set to 7 again.
            settings.SelectedRecentListSize = 7;
        }

        [Fact]
        public void ProjectCreatedFromATemplateInTheDocumentSystemTakesTheTemplateContent()
        {
            var ds = NewDatasource();
            var templateId = CheckInProject(Id(ds, "F2"), "Template.PwdiProj", p =>
            {
                p.Add(new ProjectFolder { Name = "Wip", FolderRole = FolderRole.Working });
                p.Add(new ProjectFolder { Name = "Std", FolderRole = FolderRole.Standards, PopulateWithBoundContent = true, MappedRepositoryFolder = Ref(Id(ds, "F3")) });
            });
            // CreateDefaultLocations starts true so the test can see the template clear it.
            var vm = new CreateProjectVm { ProjectFolder = new Folder(Id(ds, "F1"), Dms.Provider), ProjectName = "Bridge", CreateDefaultLocations = true };
            var changed = new List<string>();
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // asTemplate forces a refresh, as the dialog's browse command does when it reads a
            // template.
            vm.Template = Open(templateId, asTemplate: true);

            // Once a template is chosen, the standards folder comes from the template: browsing
            // for one is disabled and default locations are switched off, with a change notice.
            Assert.True(vm.CanCreateProject && vm.HaveStandardsFolder && vm.CanCopyHaveStandardsFolder);
            Assert.False(vm.BrowsePwFolderCmd.CanExecute(null));
            Assert.False(vm.CreateDefaultLocations);
            Assert.Contains("CreateDefaultLocations", changed);

            // ProjectBrowserViewModel.NewCmdExecute, document-system store, template branch
            var filename = vm.ProjectFilename;
            // Creating the document in F1 gives its id, and GetFileName gives the local file that
            // the template project is written to.
            var id = Dms.Provider.Document.Create(vm.ProjectFolder, vm.ProjectName, ref filename, vm.Description);
            var moniker = Dms.Provider.DocumentInfo.GetFileName(id);
            vm.Template.Project.SaveAs(moniker);
            var project = new Project(moniker);
            project.Load();
            project.Name = vm.ProjectName;
            Assert.True(project.Save());
            // The steps run in order: save locally, push the server copy, then unlock with
            // check-in; && stops at the first step that fails.
            Assert.True(Dms.Provider.Document.SaveLocally(id) && Dms.Provider.Document.UpdateServerCopy(id) && Dms.Provider.Document.UnLock(id, true));

            // Purging before a forced refresh makes the checks read what was checked in, not the
            // file just written.
            Dms.Provider.Document.Purge(id);
            var created = Open(id, asTemplate: true);
            Assert.Equal("Bridge", created.Name);
            Assert.Equal(new[] { "Wip", "Std" }, Names(created.Project.Folders));
            // Std's link to F3 survives the copy from the template.
            Assert.Equal(Id(ds, "F3"), created.Project.Folders.Last().MappedRepositoryFolder.RepositoryId);
        }

        [Fact]
        public void CreateDialogAllowsTheStandardsCopyOnlyWithinTheProjectDatasource()
        {
            var ds = NewDatasource();
            var other = NewDatasource();
            // the standards folder picked before the location
            var early = new CreateProjectVm { PwFolder = new Folder(Id(ds, "F3"), Dms.Provider) };
            // Copying is not offered until a project location is set.
            Assert.False(early.CanCopyHaveStandardsFolder);
            early.ProjectFolder = new Folder(Id(ds, "F1"), Dms.Provider);
            // Choosing a location in the same datasource as the standards folder allows the copy
            // and turns it on.
            Assert.True(early.CanCopyHaveStandardsFolder && early.CreateCopyOfStandardsFolder);
            var vm = new CreateProjectVm { ProjectFolder = new Folder(Id(ds, "F1"), Dms.Provider) };
            Assert.Equal(LocalizedStrings.Project_name_requried, vm.WarningText);

            vm.PwFolder = new Folder(Id(other, "F3"), Dms.Provider);
            // A standards folder from another datasource disallows the copy and clears the flag.
            Assert.False(vm.CanCopyHaveStandardsFolder);
            Assert.False(vm.CreateCopyOfStandardsFolder);
            vm.CreateCopyOfStandardsFolder = true;
            vm.PwFolder = new Folder(Id(ds, "F3"), Dms.Provider);
            // After the flag is set, picking F3 of the project's datasource leaves copying allowed
            // and on.
            Assert.True(vm.CanCopyHaveStandardsFolder && vm.CreateCopyOfStandardsFolder);

            vm.WorkingDocument = "C:\\models\\central.rvt";
            vm.CreateEmptyProject = true;
            // An empty project clears the standards folder and working document and disables both
            // browse commands.
            Assert.Null(vm.PwFolder);
            Assert.Null(vm.WorkingDocument);
            Assert.False(vm.BrowseTemplateProjectCmd.CanExecute(null) || vm.BrowsePwFolderCmd.CanExecute(null));
        }

        [Fact]
        public void FolderEditorAppliesADocumentSystemLinkAndKeepsOnlyMappingsOfTheRole()
        {
            var ds = NewDatasource();
            var project = new Project(Path.GetTempFileName());
            var docMapping = new Mapping { Name = "doc", Type = MappingType.DocMapping };
            project.Mappings.Add(docMapping);
            project.Mappings.Add(new Mapping { Name = "proj", Type = MappingType.ProjMapping });
            var folder = new ProjectFolder { Name = "Std", FolderRole = FolderRole.Working, MappedRepositoryFolder = Ref(Id(ds, "F3")) };
            project.Add(folder);
            var vm = new FolderEditorViewModel { Project = project, Folder = folder, NamingRule = "$A$_$B" };

            // This naming rule is reported as wrongly formatted.
            Assert.True(vm.IncorrectNamingFormat);
            // For the Working role only doc mappings are offered, after a null entry for no
            // mapping.
            Assert.Equal(new[] { null, "doc" }, vm.Mappings.Select(m => m.Name));
            vm.Mapping = docMapping;
            vm.Role = FolderRole.Standards;
            // Nothing has been applied yet, so the folder still has no attribute mapping.
            Assert.Null(folder.AttributeMapping);
            // The Standards role offers proj mappings instead.
            Assert.Equal(new[] { null, "proj" }, vm.Mappings.Select(m => m.Name));

            vm.BindFolderContent = true;
            vm.ApplyChangesToObject();
            // Binding content fills the folder from its linked F3, which holds only title.dwg.
            Assert.Equal(new[] { "title.dwg" }, Names(folder.Items));
            Assert.False(vm.CanRemap);
        }
    }
}
