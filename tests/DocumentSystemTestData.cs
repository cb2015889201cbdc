using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using DmsApi;
using DmsApi.Storage;
using PwdiProject;
using PwdiProjectPresentation.ProjectStorage;
using PwdiProjectPresentationDms;
using PwdiProjectPresentationDocument;
using Xunit;

// The test classes share the program's static state (Dms.Provider and its active connection,
// Settings.Default, the share client's URLs), so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Set-up shared by the tests over the document-system replacement (stubs/DmsApi): each test has a
    // datasource of its own under DMSAPI_ROOT.
    internal static class DocumentSystemTestData
    {
        // Points the replacement at a temp folder and a test user unless the run names them. Every test
        // class that reaches Dms.Provider calls this from its static constructor, which runs before the
        // class's first test, whichever class runs first; a second call changes nothing.
        public static void SetUpEnvironment()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DMSAPI_ROOT")))
                Environment.SetEnvironmentVariable("DMSAPI_ROOT", Path.Combine(Path.GetTempPath(), "dmsapi-tests"));
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DMSAPI_USER")))
                Environment.SetEnvironmentVariable("DMSAPI_USER", "alice");
        }

        public static string Id(string ds, string obj)
        {
            return @"::ODMA\DMSAPI\" + ds + @"\" + obj;
        }

        // A new datasource with the given Folder elements (F1 among them); logged in.
        public static string NewDatasource(string folders)
        {
            var ds = "ds" + Guid.NewGuid().ToString("N");
            var dir = Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("DMSAPI_ROOT"), ds)).FullName;
            File.WriteAllText(Path.Combine(dir, "datasource.xml"), "<Datasource>" + folders + "</Datasource>");
            Assert.True(Dms.Provider.GetConnectionByFolder(Id(ds, "F1")).Login());
            return ds;
        }

        public static string CheckIn(string folderId, string fileName, string content)
        {
            var path = fileName;
            var id = Dms.Provider.Document.Create(new Folder(folderId, Dms.Provider), fileName, ref path, "");
            File.WriteAllText(path, content);
            Assert.True(Dms.Provider.Document.UnLock(id, true));
            return id;
        }

        // A project named after its file, filled by fill and checked in.
        public static string CheckInProject(string folderId, string fileName, Action<Project> fill)
        {
            var temp = Path.GetTempFileName();
            var project = new Project(temp) { Name = Path.GetFileNameWithoutExtension(fileName) };
            fill(project);
            Assert.True(project.Save());
            return CheckIn(folderId, fileName, File.ReadAllText(temp));
        }

        // As ProjectDocumentManager.OpenProject opens a document-system project (OpenProject itself
        // names message-box types, so it cannot run under Mono; SelectProject and Close can). asTemplate:
        // as CreateProjectVm.BrowseTemplateProjectCmdExecute reads a template, with a forced refresh.
        public static ProjectDocument Open(string odmaid, bool asTemplate = false)
        {
            var doc = DmsDocument.FromOdmaid(Dms.Provider, odmaid);
            var document = new PwProjectDocument(doc);
            if (asTemplate)
                doc.UpdateLocalCopy(UpdateDocumentFlags.Force);
            else
                Assert.Equal(HttpStatusCode.OK, document.UpdateLocalCopy());
            return (ProjectDocument)Activator.CreateInstance(typeof(ProjectDocument), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { document }, null);
        }

        public static RepositoryObjectRef Ref(string id, RepositoryType type = RepositoryType.DMS)
        {
            return new RepositoryObjectRef { Repository = new Repository { RepositoryType = type }, RepositoryId = id, RepositoryPath = id };
        }

        public static IEnumerable<string> Names(IEnumerable<NamedObject> objects)
        {
            return objects.Select(o => o.Name);
        }
    }
}
