/*
 * Tests the Project model on its own, without any document system. A project with mappings,
 * component types, nested folders, items and an attachment is saved to a temporary file and loaded
 * into a new Project. That Project's Load returns a map from each object's Id to the loaded
 * object, and the test checks that every cross-reference resolves to loaded objects. Further tests
 * cover files that are not projects, reordering sibling folders with MoveChlidFolderBefore, and
 * Save on a path whose directory does not exist.
 */
using System.IO;
using System.Linq;
using PwdiProject;
using Xunit;

namespace Tests
{
    public class ProjectModelTests
    {
        /// <summary>
        /// Builds a reference whose repository id and path are both the given string, so one value
        /// identifies it in assertions; OriginalName is always n.
        /// </summary>
        static RepositoryObjectRef Ref(RepositoryType type, string id)
        {
            return new RepositoryObjectRef { Repository = new Repository { RepositoryType = type }, RepositoryId = id, RepositoryPath = id, OriginalName = "n" };
        }

        [Fact]
        public void SavedProjectLoadsWithItsFoldersItemsMappingsAndAttachments()
        {
            // GetTempFileName creates an empty file, which Save then overwrites.
            var path = Path.GetTempFileName();
            var project = new Project(path) { Name = "P", ConnectProjectId = "c1", ConnectProjectName = "Connected", UpdateProjectOnOpen = true };
            var mapping = new Mapping { Name = "M", Target = "Env", Type = MappingType.ProjMapping };
            project.Mappings.Add(mapping);
            project.ComponentTypes.Add(new ComponentType { Name = "Pump" });
            // Publish is mapped to a DMS folder, which the loaded copy reports through IsPwMapped.
            // Its AttributeMapping is the project's own mapping, so loading must resolve it to
            // that same object.
            var publish = new ProjectFolder { Name = "Publish", FolderRole = FolderRole.Publish, NamingRule = "$Name$", AttributeMapping = mapping,
                                              CreateVersionsOnPublish = true, MappedRepositoryFolder = Ref(RepositoryType.DMS, "dms-folder") };
            var content = new ProjectFolder { Name = "Content", FolderRole = FolderRole.ExternalContent, MappedLocalFolder = @"C:\cache", UsesMappedLocalFolder = true };
            project.Add(publish);
            project.Add(content);
            // Sub is nested in Content, so the loaded copy can be checked for its presentation
            // path, its parent folder and the parent's local folder mapping.
            var sub = new ProjectFolder { Name = "Sub", PopulateWithBoundContent = true, MappedRepositoryFolder = Ref(RepositoryType.Local, @"C:\src\sub") };
            content.Add(sub);
            var source = new ProjectItem { Name = "source.dwg", Version = "#0", Document = Ref(RepositoryType.ProjectShare, "share-doc") };
            var output = new ProjectItem { Name = "out.pdf", Document = Ref(RepositoryType.DMS, "dms-doc") };
            // The attachment links output, its master, to source. After loading, both ends must
            // resolve to the loaded items, and its RepositoryId is expected to come from source's
            // document.
            output.Attachments.Add(new Attachment { Name = "ref", ProjectItem = source, MasterObject = output });
            // Each item is added to its folder and, separately, to the project; the project's list
            // is what ItemsFlat counts, two here.
            sub.Add(source);
            project.Add(source);
            publish.Add(output);
            project.Add(output);
            Assert.True(project.Save());

            var loaded = new Project(path);
            var objects = loaded.Load();
            File.Delete(path);

            // A first save yields LoadedVersion "1".
            Assert.Equal("1", loaded.LoadedVersion);
            // Besides the folders and items, the map holds the project itself under its own Id.
            Assert.Same(loaded, objects[project.Id]);
            Assert.Equal(new[] { "c1", "Connected" }, new[] { loaded.ConnectProjectId, loaded.ConnectProjectName });
            Assert.True(loaded.UpdateProjectOnOpen);
            Assert.Equal("Pump", loaded.ComponentTypes.Single().Name);
            // The nested Sub is listed after the two top-level folders.
            Assert.Equal(new[] { "Publish", "Content", "Sub" }, loaded.GetAllFolders().Select(f => f.Name));
            var lPublish = (ProjectFolder)objects[publish.Id];
            Assert.Same(loaded.Mappings.Single(), lPublish.AttributeMapping);
            Assert.Equal(MappingType.ProjMapping, lPublish.AttributeMapping.Type);
            Assert.True(lPublish.IsPwMapped && lPublish.CreateVersionsOnPublish);
            Assert.Equal("$Name$", lPublish.NamingRule);
            var lSub = (ProjectFolder)objects[sub.Id];
            Assert.Equal(new[] { "Content" }, lSub.PresentationPath.Select(f => f.Name));
            Assert.Same(loaded, lSub.Project);
            Assert.Equal(@"C:\cache", lSub.ParentFolder.MappedLocalFolder);
            Assert.True(lSub.PopulateWithBoundContent && lSub.ParentFolder.UsesMappedLocalFolder);
            // LinkedPath is expected to be the path of Sub's Local reference.
            Assert.Equal(@"C:\src\sub", lSub.LinkedPath);
            var lSource = (ProjectItem)objects[source.Id];
            // A ProjectShare reference makes IsProjectShareMapped true.
            Assert.True(lSource.IsProjectShareMapped);
            Assert.Equal("#0", lSource.Version);
            Assert.Same(lSub, lSource.ParentFolder);
            var lOutput = (ProjectItem)objects[output.Id];
            var attachment = lOutput.Attachments.Single();
            Assert.Same(lSource, attachment.ProjectItem);
            Assert.Same(lOutput, attachment.MasterObject);
            Assert.Equal("share-doc", attachment.RepositoryId);
            Assert.Equal(2, loaded.ItemsFlat.Count());
        }

        /// <summary>
        /// Neither plain text nor well-formed XML with another root element gives a version; both
        /// leave no folders and a map holding only the project.
        /// </summary>
        [Theory]
        [InlineData("not xml at all")]
        [InlineData("<Settings Version=\"1\" />")]
        public void FileThatIsNotAProjectGivesNoVersion(string text)
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            var project = new Project(path);
            var objects = project.Load();
            File.Delete(path);

            Assert.Equal("", project.LoadedVersion);
            Assert.Empty(project.Folders);
            Assert.Same(project, objects.Values.Single());
        }

        [Fact]
        public void MovingAFolderBeforeAnotherReordersItsSiblings()
        {
            var project = new Project("p");
            var folders = new[] { "A", "B", "C" }.Select(n => new ProjectFolder { Name = n }).ToList();
            folders.ForEach(project.Add);

            // Moving C before A gives CAB. A null target means the end: the test expects false for
            // B, which is already last in CAB, and true for C, giving ABC.
            Assert.True(project.MoveChlidFolderBefore(folders[2], folders[0]));
            Assert.Equal("CAB", string.Concat(project.Folders.Select(f => f.Name)));
            Assert.False(project.MoveChlidFolderBefore(folders[1], null));
            Assert.True(project.MoveChlidFolderBefore(folders[2], null));
            Assert.Equal("ABC", string.Concat(project.Folders.Select(f => f.Name)));
        }

        [Fact]
        public void SaveReportsAFileThatCannotBeWritten()
        {
            // The directory named here does not exist, so Save is expected to return false rather
            // than throw.
            var project = new Project(Path.Combine(Path.GetTempPath(), "no-such-dir-4711", "p.PwdiProj"));
            Assert.False(project.Save());
        }
    }
}
