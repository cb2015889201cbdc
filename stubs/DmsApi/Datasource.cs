// Replacement of the document management system's client API, written from this program's calls.
// This file: the state on disk behind it. The root folder is named by the environment variable
// DMSAPI_ROOT (default: %LOCALAPPDATA%\DmsApi). Each datasource
// is a folder under the root holding
//   datasource.xml             folders, documents (lock owner, versions, attributes, workflow state),
//                              environments and workflows
//   files\<id>                 the checked-in content of each document
//   work\dmsNNNNN\<file>       local working copies of the documents of folder NNNNN
//   work\dmsNNNNN\verNNNNN\<file>  local copies of older versions
// Ids are "::ODMA\DMSAPI\<datasource>\F<number>" for folders and "...\D<number>" for documents.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DmsApi
{
    internal class Datasource
    {
        private const string IdPrefix = @"::ODMA\DMSAPI\";
        internal const string MonikerPrefix = @"pw:\\";

        private Datasource(string name)
        {
            Name = name;
            Dir = Path.Combine(Root, name);
            Xml = XDocument.Load(Path.Combine(Dir, "datasource.xml")).Root;
        }

        public string Name { get; private set; }
        public string Dir { get; private set; }
        public XElement Xml { get; private set; }

        public static string Root
        {
            get
            {
                return Setting("DMSAPI_ROOT") ?? Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "DmsApi");
            }
        }

        public static string Setting(string variable)
        {
            var value = System.Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? null : value;
        }

        // Every datasource under the root; an empty root gets one datasource with one folder.
        public static List<string> Names()
        {
            Directory.CreateDirectory(Root);
            var names = Directory.GetDirectories(Root).Where(d => File.Exists(Path.Combine(d, "datasource.xml")))
                                 .Select(Path.GetFileName).ToList();
            if (names.Count == 0)
            {
                Directory.CreateDirectory(Path.Combine(Root, "Default"));
                new XElement("Datasource", new XElement("Folder", new XAttribute("Id", 1), new XAttribute("Name", "Documents")))
                    .Save(Path.Combine(Root, "Default", "datasource.xml"));
                names.Add("Default");
            }
            return names;
        }

        public static bool Exists(string name)
        {
            return !string.IsNullOrEmpty(name) && File.Exists(Path.Combine(Root, name, "datasource.xml"));
        }

        public static Datasource Load(string name)
        {
            return Exists(name) ? new Datasource(name) : null;
        }

        // Splits an id into datasource, kind ('F' or 'D') and number; false when it is not one.
        public static bool Parse(string odmaid, out string datasource, out char kind, out int number)
        {
            datasource = null;
            kind = ' ';
            number = 0;
            if (odmaid == null || !odmaid.StartsWith(IdPrefix, System.StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            var parts = odmaid.Substring(IdPrefix.Length).Split('\\');
            if (parts.Length != 2 || parts[1].Length < 2 || !int.TryParse(parts[1].Substring(1), out number))
            {
                return false;
            }
            datasource = parts[0];
            kind = char.ToUpperInvariant(parts[1][0]);
            return true;
        }

        // Loads the datasource of the id and finds its folder ('F') or document ('D'); null when it does not resolve.
        public static XElement Find(string odmaid, char kind, out Datasource ds)
        {
            string name;
            char k;
            int number;
            ds = Parse(odmaid, out name, out k, out number) && k == kind ? Load(name) : null;
            return ds == null ? null : kind == 'F' ? ds.Folder(number) : ds.Doc(number);
        }

        public string Id(XElement e)
        {
            return IdPrefix + Name + "\\" + (e.Name == "Folder" ? "F" : "D") + (int)e.Attribute("Id");
        }

        public IEnumerable<XElement> Folders { get { return Xml.Elements("Folder"); } }
        public IEnumerable<XElement> Docs { get { return Xml.Elements("Document"); } }

        public XElement Folder(int? id)
        {
            return Folders.FirstOrDefault(f => (int)f.Attribute("Id") == id);
        }

        public XElement Doc(int? id)
        {
            return Docs.FirstOrDefault(d => (int)d.Attribute("Id") == id);
        }

        public IEnumerable<XElement> SubFolders(XElement parent)
        {
            var parentId = parent == null ? null : (int?)parent.Attribute("Id");
            return Folders.Where(f => (int?)f.Attribute("Parent") == parentId).OrderBy(f => (string)f.Attribute("Name"));
        }

        // The current documents of a folder; older versions are left out.
        public IEnumerable<XElement> Documents(XElement folder)
        {
            return Docs.Where(d => (int)d.Attribute("Folder") == (int)folder.Attribute("Id") && d.Attribute("VersionOf") == null)
                       .OrderBy(d => (string)d.Attribute("FileName"));
        }

        public int NewId()
        {
            return Xml.Elements().Where(e => e.Attribute("Id") != null).Select(e => (int)e.Attribute("Id")).DefaultIfEmpty().Max() + 1;
        }

        // A value set on the folder or, when it has none, on the nearest parent that has one.
        public string Inherited(XElement folder, string attribute)
        {
            return Lineage(folder).Select(f => (string)f.Attribute(attribute)).FirstOrDefault(v => v != null);
        }

        // The folder and its parents, nearest first.
        public IEnumerable<XElement> Lineage(XElement folder)
        {
            for (var f = folder; f != null; f = Folder((int?)f.Attribute("Parent")))
            {
                yield return f;
            }
        }

        public string FolderMoniker(XElement folder)
        {
            return MonikerPrefix + Name + "\\" + string.Join("\\", Lineage(folder).Reverse().Select(f => (string)f.Attribute("Name")));
        }

        public string WorkDir(XElement folder)
        {
            return Path.Combine(Dir, "work", "dms" + ((int)folder.Attribute("Id")).ToString("D5"));
        }

        public string LocalPath(XElement doc)
        {
            var dir = WorkDir(Folder((int)doc.Attribute("Folder")));
            if (doc.Attribute("VersionOf") != null)
            {
                dir = Path.Combine(dir, "ver" + ((int)doc.Attribute("Id")).ToString("D5"));
            }
            return Path.Combine(dir, (string)doc.Attribute("FileName"));
        }

        public string ServerPath(XElement doc)
        {
            return Path.Combine(Dir, "files", ((int)doc.Attribute("Id")).ToString());
        }

        public void Save()
        {
            Xml.Save(Path.Combine(Dir, "datasource.xml"));
        }
    }
}
