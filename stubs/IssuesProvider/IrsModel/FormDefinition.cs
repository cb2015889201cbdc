// Stands in for the issue-service client's form definition: the editor layout of an issue. The
// form <root>/forms/<form id>.xml is served when it exists, otherwise the form shipped with this
// replacement (IssueForm.xml).
using System.IO;
using System.Xml;

namespace IssuesProvider.IrsModel
{
    public class FormDefinition
    {
        internal FormDefinition(string formId)
        {
            DefinitionXml = new XmlDocument();
            var file = Path.Combine(IrsStore.Root, "forms", formId + ".xml");
            if (File.Exists(file))
            {
                DefinitionXml.Load(file);
                return;
            }
            using (var stream = typeof(FormDefinition).Assembly.GetManifestResourceStream("IssuesProvider.IssueForm.xml"))
                DefinitionXml.Load(stream);
        }

        public XmlDocument DefinitionXml { get; }
    }
}
