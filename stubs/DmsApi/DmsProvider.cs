// Replacement of the document management system's client API, written from this program's calls.
// This file: the provider (connections, login, id and moniker lookups, log) and its connection.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DmsApi.Interfaces;

namespace DmsApi
{
    /// <summary>
    /// Entry point of the document management system: one connection per datasource under the root folder.
    /// </summary>
    public class DmsProvider : ISession
    {
        private readonly Dictionary<string, Connection> _connections = new Dictionary<string, Connection>(StringComparer.OrdinalIgnoreCase);

        public DmsProvider()
        {
            Document = new DocumentApi(this);
            DocumentInfo = new DocumentInfoApi(this);
            Folder = new FolderApi(this);
            Environment = new EnvironmentApi();
            Workflow = new WorkflowApi(this);
            UI = new UiApi(this);
        }

        public DocumentApi Document { get; private set; }
        public DocumentInfoApi DocumentInfo { get; private set; }
        public FolderApi Folder { get; private set; }
        public EnvironmentApi Environment { get; private set; }
        public WorkflowApi Workflow { get; private set; }
        public UiApi UI { get; private set; }

        // The connection last logged in or opened through.
        public IConnection ActiveConnection { get; internal set; }

        public bool IsLoggedIn
        {
            get { return ActiveConnection != null && ActiveConnection.IsLoggedIn; }
        }

        public IConnection GetConnectionByDocument(string odmaid)
        {
            return ConnectionOf(odmaid);
        }

        public IConnection GetConnectionByFolder(string folderOdmaid)
        {
            return ConnectionOf(folderOdmaid);
        }

        // The same instance each time for a datasource; null when the id names no datasource.
        internal Connection ConnectionOf(string odmaid)
        {
            string name;
            char kind;
            int number;
            return Datasource.Parse(odmaid, out name, out kind, out number) ? ConnectionNamed(name) : null;
        }

        internal Connection ConnectionNamed(string datasource)
        {
            Connection connection;
            if (!_connections.TryGetValue(datasource, out connection) && Datasource.Exists(datasource))
            {
                connection = new Connection(this, datasource);
                _connections.Add(datasource, connection);
            }
            return connection;
        }

        // Like Datasource.Find, but only for a logged-in connection; user is then the logged-in user.
        internal XElement Session(string odmaid, char kind, out Datasource ds, out string user)
        {
            var connection = ConnectionOf(odmaid);
            user = connection == null ? null : connection.User;
            ds = null;
            return connection != null && connection.IsLoggedIn ? Datasource.Find(odmaid, kind, out ds) : null;
        }

        /// <summary>
        /// Local working-copy path of a document, whether or not the file is there; null for an unknown id.
        /// </summary>
        public string PathFromOdmaId(string odmaid)
        {
            Datasource ds;
            var doc = Datasource.Find(odmaid, 'D', out ds);
            return doc == null ? null : ds.LocalPath(doc);
        }

        public string OdmaidFromFolderMoniker(string moniker)
        {
            Datasource ds;
            var folder = FolderFromMoniker(moniker, 0, out ds);
            return folder == null ? null : ds.Id(folder);
        }

        public string OdmaidFromDocumentMoniker(string moniker)
        {
            Datasource ds;
            var folder = FolderFromMoniker(moniker, 1, out ds);
            var doc = folder == null ? null : ds.Documents(folder).FirstOrDefault(
                d => string.Equals((string)d.Attribute("FileName"), moniker.Substring(moniker.LastIndexOf('\\') + 1), StringComparison.OrdinalIgnoreCase));
            return doc == null ? null : ds.Id(doc);
        }

        // Walks "pw:\\<datasource>\<folder>\<folder>..." down from the datasource, leaving out the last 'skip' names.
        private static XElement FolderFromMoniker(string moniker, int skip, out Datasource ds)
        {
            ds = null;
            if (moniker == null || !moniker.StartsWith(Datasource.MonikerPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            var names = moniker.Substring(Datasource.MonikerPrefix.Length).Split('\\');
            ds = Datasource.Load(names[0]);
            XElement folder = null;
            for (var i = 1; ds != null && i < names.Length - skip; i++)
            {
                folder = ds.SubFolders(folder).FirstOrDefault(f => string.Equals((string)f.Attribute("Name"), names[i], StringComparison.OrdinalIgnoreCase));
                if (folder == null)
                {
                    return null;
                }
            }
            return folder;
        }

        public void WriteError(string message)
        {
            Write("Error", message);
        }

        public void WriteInfo(string message)
        {
            Write("Info", message);
        }

        // Appends to dmsapi.log in the root folder and to the trace.
        private static void Write(string kind, string message)
        {
            Trace.WriteLine(message, "DmsApi " + kind);
            Directory.CreateDirectory(Datasource.Root);
            File.AppendAllText(Path.Combine(Datasource.Root, "dmsapi.log"),
                string.Format("{0:u} {1}: {2}{3}", DateTime.Now, kind, message, System.Environment.NewLine));
        }
    }

    internal class Connection : IConnection
    {
        private readonly DmsProvider _provider;

        public Connection(DmsProvider provider, string datasource)
        {
            _provider = provider;
            Datasource = datasource;
        }

        public string Datasource { get; private set; }
        public string User { get; private set; }
        public bool IsLoggedIn { get; private set; }

        public bool Login()
        {
            if (!IsLoggedIn)
            {
                var user = DmsApi.Datasource.Setting("DMSAPI_USER") ?? Dialogs.Forms.AskText(Datasource, "User name:", System.Environment.UserName);
                if (string.IsNullOrEmpty(user))
                {
                    return false;
                }
                User = user;
                IsLoggedIn = true;
            }
            _provider.ActiveConnection = this;
            return true;
        }

        public IEnumerable<DmsInterfaces.Environment> Environments
        {
            get
            {
                return DmsApi.Datasource.Load(Datasource).Xml.Elements("Environment").Select(e => new DmsInterfaces.Environment(
                    (string)e.Attribute("Name"),
                    e.Elements("Attribute").Select(a => new DmsInterfaces.EnvironmentAttribute
                    {
                        Name = (string)a.Attribute("Name"),
                        DisplayName = (string)a.Attribute("DisplayName") ?? (string)a.Attribute("Name"),
                        Value = (string)a.Attribute("Value")
                    }).ToList())).ToList();
            }
        }

        public IEnumerable<DmsInterfaces.Workflow> Workflows
        {
            get
            {
                return DmsApi.Datasource.Load(Datasource).Xml.Elements("Workflow").Select(w => new DmsInterfaces.Workflow
                {
                    Name = (string)w.Attribute("Name"),
                    States = w.Elements("State").Select(s => new DmsInterfaces.WorkflowState { Id = (int)s.Attribute("Id") }).ToList()
                }).ToList();
            }
        }
    }
}
