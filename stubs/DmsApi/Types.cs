// Replacement of the document management system's client API, written from this program's calls.
// This file: the interfaces, enums and small value types the program names.
using System.Collections.Generic;
using System.Linq;

namespace DmsApi.Interfaces
{
    /// <summary>
    /// The session with one datasource.
    /// </summary>
    public interface IConnection
    {
        bool IsLoggedIn { get; }
        // Logs in when needed (the user comes from DMSAPI_USER or a login dialog) and makes this the active connection.
        bool Login();
        string Datasource { get; }
        string User { get; }
        IEnumerable<DmsInterfaces.Environment> Environments { get; }
        IEnumerable<DmsInterfaces.Workflow> Workflows { get; }
    }

    public interface ISession
    {
        IConnection GetConnectionByDocument(string odmaid);
    }
}

namespace DmsApi
{
    public enum DmsDialogResult
    {
        OK,
        Cancel,
        Error,
        DmsCreOpeFileNotExists
    }

    public enum OpenDocumentMode
    {
        // Get the local copy when it is missing or older than the checked-in one.
        ReadOnly,
        // Get the latest checked-in content.
        UpdateVersion,
        DownloadOnly
    }

    public enum UpdateDocumentFlags
    {
        // Refresh the local copy when it differs from the checked-in one.
        None,
        // Refresh only a missing or older local copy.
        NoOverwrite,
        // Always refresh.
        Force
    }

    /// <summary>
    /// A property of a project folder; setting Value stores it in the datasource.
    /// </summary>
    public class ProjectFolderProperty
    {
        private readonly string _folderOdmaid;
        private object _value;

        internal ProjectFolderProperty(string folderOdmaid, string name, string displayName, string value)
        {
            _folderOdmaid = folderOdmaid;
            Name = name;
            DisplayName = displayName;
            _value = value;
        }

        public string Name { get; private set; }
        public string DisplayName { get; private set; }

        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                Datasource ds;
                var folder = Datasource.Find(_folderOdmaid, 'F', out ds);
                var property = folder == null ? null : folder.Elements("Property").FirstOrDefault(p => (string)p.Attribute("Name") == Name);
                if (property != null)
                {
                    property.SetAttributeValue("Value", value);
                    ds.Save();
                }
            }
        }
    }
}

namespace DmsInterfaces
{
    public class Environment
    {
        internal Environment(string name, List<EnvironmentAttribute> attributes)
        {
            Name = name;
            Attributes = attributes;
        }

        public string Name { get; private set; }
        internal List<EnvironmentAttribute> Attributes { get; private set; }
    }

    /// <summary>
    /// An attribute an environment defines; Value starts as its default.
    /// </summary>
    public class EnvironmentAttribute
    {
        public string Name { get; internal set; }
        public string DisplayName { get; internal set; }
        public object Value { get; set; }
    }

    public class Workflow
    {
        internal string Name { get; set; }
        internal List<WorkflowState> States { get; set; }
    }

    public class WorkflowState
    {
        public int Id { get; internal set; }
    }
}
