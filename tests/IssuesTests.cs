/*
 * Runs the issue form pipeline against issues that the provider stores under a temp root of each
 * test's own. xUnit builds a new instance for every test, so the constructor and Dispose give each
 * test an empty store. Issues are created through IrsProject. IssueFormVm then turns an issue's
 * FormDefinition into property editors, and BuildForm waits for those editors to appear. Tests
 * edit values through the bindings, save them and read them back from a fresh IrsProject.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using IssuesPresentation;
using IssuesPresentation.FormRender;
using IssuesProvider.IrsClient;
using IssuesProvider.IrsModel;
using Xunit;

namespace Tests
{
    public class IssuesTests : IDisposable
    {
        /// <summary>
        /// Form id that every issue here is created with; the namespace test writes its own form
        /// file under this id.
        /// </summary>
        private const string FormId = "9440f41672f43959384b8f6529dcdd9af1229331";
        /// <summary>
        /// Unique per test instance, so AllIssues.Single() in a test sees only the issue that test
        /// stored.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "issues-" + Guid.NewGuid().ToString("N"));

        public IssuesTests()
        {
            // Must be set before any IrsProject is constructed in a test so that the issues it
            // stores land under _root.
            Environment.SetEnvironmentVariable("ISSUES_PROVIDER_ROOT", _root);
        }

        public void Dispose()
        {
            // Some tests never create the folder, so the check avoids deleting a missing
            // directory; the delete is recursive.
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        private static IssueFormVm BuildForm(FormDefinition form, int editors)
        {
            var vm = new IssueFormVm(form);
            // PropertyEditors may still be null or incomplete just after construction, so this
            // polls for up to 10 seconds; the ?. treats null as not ready, and a timeout fails the
            // test.
            Assert.True(SpinWait.SpinUntil(() => vm.PropertyEditors?.Count == editors, 10000));
            return vm;
        }

        [Fact]
        public void ServedFormEditsAndSavesTheIssue()
        {
            var project = new IrsProject("p1");
            var stored = project.CreateIssue(new Issue("Subject 1", "Model 1", project, FormId));

            var form = BuildForm(stored.FormDefinition, 5);
            Assert.Equal(new[] { "Subject", "ModelName", "AssignedTo", "Priority", "Closed" },
                form.PropertyEditors.Select(e => e.ValueBinding.PropertyName));
            Assert.Equal(new[] { ControlTypes.TextBox, ControlTypes.TextBox, ControlTypes.SelectList, ControlTypes.SelectList, ControlTypes.Checkbox },
                form.PropertyEditors.Select(e => e.Type));
            var subject = form.PropertyEditors[0].ValueBinding;
            var closed = form.PropertyEditors[4].ValueBinding;
            Assert.Equal("Subject 1", subject.GetValue(stored.Instance));
            // GetValue returns text, so the Closed flag reads back as "False" rather than a bool.
            Assert.Equal("False", closed.GetValue(stored.Instance));

            // What the editor's Save writes, then what a reload reads back.
            subject.SetValue(stored.Instance, "Door missing");
            closed.SetValue(stored.Instance, true);
            // A new IrsProject reads the store afresh, so the checks below test what was
            // persisted, not the in-memory issue.
            Assert.True(stored.UpdateServerCopy());
            var reloaded = new IrsProject("p1").AllIssues.Single();
            Assert.Equal("Door missing", reloaded.Subject);
            // The first issue in an empty store keeps IdNumber "1" through the save.
            Assert.Equal("1", reloaded.Instance.properties["IdNumber"]);
            Assert.Equal("True", reloaded.Instance.properties["Closed"].ToString());
        }

        [Fact]
        public void FormWithChildrenOutsideTheNamespaceStillBinds()
        {
            var project = new IrsProject("p1");
            // Takes the served form's root namespace so the handwritten form matches it; xmlns=''
            // then puts DataBinding and LabeledControl children outside that namespace.
            var ns = new Issue("s", "m", project, FormId).FormDefinition.DefinitionXml.DocumentElement.NamespaceURI;
            Directory.CreateDirectory(Path.Combine(_root, "forms"));
            File.WriteAllText(Path.Combine(_root, "forms", FormId + ".xml"),
                "<Form xmlns='" + ns + "'><DataBindings><DataBinding xmlns=''><Binding>s:Issue.Priority</Binding><ElementId>p</ElementId></DataBinding></DataBindings>" +
                "<Controls><Panel><Children><LabeledControl xmlns=''><ElementId>p</ElementId><Label><DisplayLabel>Prio</DisplayLabel></Label>" +
                "<Control><Type>SelectList</Type><ListItems>[\"High\",\"Low\"]</ListItems></Control></LabeledControl></Children></Panel></Controls></Form>");

            // A fresh Issue reads the form definition after the file above is written.
            var editor = BuildForm(new Issue("s", "m", project, FormId).FormDefinition, 1).PropertyEditors.Single();

            Assert.Equal("Priority", editor.ValueBinding.PropertyName);
            Assert.Equal("Prio", editor.DisplayLabel);
            Assert.Equal(new[] { "High", "Low" }, editor.ListItems);
        }

        [Fact]
        public void SubjectAndClosedEditorsTakeTheLocalizedLabels()
        {
            var map = new BindingMap();
            map.ElementToProperty.Add("s", "Issue.Subject");
            map.ElementToProperty.Add("c", "Issue.Closed");

            // The mapped property decides the label: Subject and Closed editors drop the given "x"
            // for their localized text.
            Assert.Equal("Subject:", new LabeledControlVM("s") { DisplayLabel = "x", ValueBinding = map.CreateElementBinding("s") }.DisplayLabel);
            Assert.Equal("Close", new LabeledControlVM("c") { DisplayLabel = "x", ValueBinding = map.CreateElementBinding("c") }.DisplayLabel);
            Assert.Null(map.CreateElementBinding("other"));
        }

        [Fact]
        public void EveryLocalizedStringIsInTheResources()
        {
            // Reflects over the static string properties, so GetValue takes null; any that resolve
            // to null or empty are listed by name.
            var missing = typeof(LocalizedStrings).GetProperties()
                .Where(p => p.PropertyType == typeof(string) && string.IsNullOrEmpty((string)p.GetValue(null)))
                .Select(p => p.Name);
            Assert.Empty(missing);
        }
    }
}
