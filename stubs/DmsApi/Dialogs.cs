// Replacement of the document management system's client API, written from this program's calls.
// This file: the provider's UI part and the document dialogs, as plain WinForms dialogs.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using DmsApi.Dialogs;
using DmsApi.Storage;

namespace DmsApi
{
    public class UiApi
    {
        private readonly DmsProvider _provider;

        internal UiApi(DmsProvider provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// Folder picker that starts at folderOdmaid and writes the chosen id back.
        /// </summary>
        public DmsDialogResult SelectFolder(string title, bool allowDsSwitch, bool allowLocal, ref string folderOdmaid, bool allowCreate)
        {
            string name = null;
            var chosen = Forms.Browse(_provider, title, folderOdmaid, allowDsSwitch, null, false, allowCreate, ref name);
            if (chosen == null)
            {
                return DmsDialogResult.Cancel;
            }
            folderOdmaid = chosen[0];
            return DmsDialogResult.OK;
        }

        /// <summary>
        /// Shows what the datasource holds about the document.
        /// </summary>
        public DmsDialogResult DocumentProperties(string odmaid)
        {
            Datasource ds;
            var doc = Datasource.Find(odmaid, 'D', out ds);
            if (doc == null)
            {
                return DmsDialogResult.DmsCreOpeFileNotExists;
            }
            var lines = doc.Attributes().Select(a => a.Name + ": " + a.Value)
                           .Concat(doc.Elements("Attribute").Select(a => (string)a.Attribute("Name") + ": " + (string)a.Attribute("Value")))
                           .Concat(new[] { "Moniker: " + _provider.DocumentInfo.GetMoniker(odmaid), "Local copy: " + ds.LocalPath(doc) });
            Forms.ShowText((string)doc.Attribute("FileName"), string.Join(System.Environment.NewLine, lines));
            return DmsDialogResult.OK;
        }
    }
}

namespace DmsApi.Dialogs
{
    public class SaveFormat
    {
        internal string Extension { get; private set; }

        public static SaveFormat FromExtension(string extension)
        {
            return new SaveFormat { Extension = extension };
        }
    }

    public class SelectDocumentDialog
    {
        private readonly DmsProvider _provider;

        public SelectDocumentDialog(DmsProvider provider)
        {
            _provider = provider;
            SelectedOdmaids = new List<string>();
        }

        public bool MultipleSelection { get; set; }
        // Only datasource documents are offered, so local files are never.
        public bool AllowLocal { get; set; }
        public bool AllowDSSwitch { get; set; }
        // "description|pattern;pattern|...", e.g. "*.ext |*.ext||".
        public string Filter { get; set; }
        public bool ReadOnly { get; set; }
        public string Title { get; set; }
        // The folder to start in.
        public Folder Folder { get; set; }
        public List<string> SelectedOdmaids { get; private set; }

        public DmsDialogResult ShowDialog()
        {
            var patterns = (Filter ?? "").Split('|').Where((p, i) => i % 2 == 1).SelectMany(p => p.Split(';'))
                                         .Select(p => p.Trim()).Where(p => p != "").ToList();
            var filter = new Regex(patterns.Count == 0 ? ".*" : "^(" + string.Join("|", patterns.Select(
                p => Regex.Escape(p).Replace(@"\*", ".*").Replace(@"\?", "."))) + ")$", RegexOptions.IgnoreCase);
            string name = null;
            var chosen = Forms.Browse(_provider, Title ?? "Select document", Folder == null ? null : Folder.OdmaId, AllowDSSwitch,
                filter, MultipleSelection, false, ref name);
            if (chosen == null)
            {
                return DmsDialogResult.Cancel;
            }
            SelectedOdmaids = chosen;
            return DmsDialogResult.OK;
        }
    }

    /// <summary>
    /// Asks for a folder and a file name and creates the document there, checked out to the user.
    /// </summary>
    public class SaveDocumentDialog
    {
        private readonly DmsProvider _provider;

        public SaveDocumentDialog(DmsProvider provider)
        {
            _provider = provider;
        }

        public bool AllowLocal { get; set; }
        public bool AllowDSSwitch { get; set; }
        public SaveFormat DefaultFormat { get; set; }
        public List<SaveFormat> SaveFormats { get; set; }
        public string Name { get; set; }
        // Its folder is the start folder when Folder is not set.
        public DmsDocument OriginalDocument { get; set; }
        public Folder Folder { get; set; }
        public DmsDocument SavedDocument { get; private set; }

        public DmsDialogResult ShowDialog()
        {
            var formats = (SaveFormats ?? new List<SaveFormat>()).Concat(new[] { DefaultFormat }).Where(f => f != null).ToList();
            var name = Name ?? "";
            var start = Folder ?? (OriginalDocument == null ? null : OriginalDocument.Folder);
            var chosen = Forms.Browse(_provider, "Save document", start == null ? null : start.OdmaId, AllowDSSwitch, null, false, true, ref name);
            if (chosen == null)
            {
                return DmsDialogResult.Cancel;
            }
            if (DefaultFormat != null && !formats.Any(f => name.EndsWith(f.Extension, System.StringComparison.OrdinalIgnoreCase)))
            {
                name += DefaultFormat.Extension;
            }
            var fileName = name;
            var id = _provider.Document.Create(new Folder(chosen[0], _provider), Path.GetFileNameWithoutExtension(name), ref fileName, name);
            if (string.IsNullOrEmpty(id))
            {
                return DmsDialogResult.Error;
            }
            SavedDocument = DmsDocument.FromOdmaid(_provider, id);
            return DmsDialogResult.OK;
        }
    }

    internal static class Forms
    {
        // A one-line question; null on cancel.
        public static string AskText(string title, string prompt, string value)
        {
            using (var form = NewForm(title, 360, 140))
            {
                var box = new TextBox { Text = value, Left = 10, Top = 32, Width = 325 };
                form.Controls.Add(new Label { Text = prompt, Left = 10, Top = 10, AutoSize = true });
                form.Controls.Add(box);
                return form.ShowDialog() == DialogResult.OK ? box.Text : null;
            }
        }

        public static void ShowText(string title, string text)
        {
            using (var form = NewForm(title, 420, 360))
            {
                form.Controls.Add(new TextBox { Text = text, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Left = 10, Top = 10, Width = 385, Height = 260 });
                form.ShowDialog();
            }
        }

        /// <summary>
        /// A tree of datasources (logged in when opened), folders and, with documentFilter, matching documents.
        /// Returns the chosen folder ids (or document ids with documentFilter); null on cancel. A non-null name is edited
        /// below the tree.
        /// </summary>
        public static List<string> Browse(DmsProvider provider, string title, string startId, bool allDatasources, Regex documentFilter,
            bool multiple, bool allowCreate, ref string name)
        {
            string startDs;
            char kind;
            int number;
            Datasource.Parse(startId, out startDs, out kind, out number);
            startDs = startDs ?? (provider.ActiveConnection == null ? null : provider.ActiveConnection.Datasource);
            var wanted = documentFilter == null ? 'F' : 'D';
            using (var form = NewForm(title, 420, 500))
            {
                var tree = new TreeView { Left = 10, Top = 10, Width = 385, Height = 340, CheckBoxes = multiple, HideSelection = false };
                var box = new TextBox { Text = name, Left = 10, Top = 360, Width = 385, Visible = name != null };
                var create = new Button { Text = "New folder", Left = 10, Top = 395, Width = 90, Visible = allowCreate };
                form.Controls.AddRange(new Control[] { tree, box, create });
                foreach (var ds in Datasource.Names().Where(d => allDatasources || startDs == null || string.Equals(d, startDs, System.StringComparison.OrdinalIgnoreCase)))
                {
                    tree.Nodes.Add(ds).Nodes.Add("");
                }
                tree.BeforeExpand += (s, e) => e.Cancel = e.Node.Parent == null && !Fill(provider, e.Node, documentFilter);
                create.Click += (s, e) => NewFolder(tree.SelectedNode);
                var startNode = tree.Nodes.Cast<TreeNode>().FirstOrDefault(n => string.Equals(n.Text, startDs, System.StringComparison.OrdinalIgnoreCase));
                if (startNode != null && Fill(provider, startNode, documentFilter))
                {
                    startNode.Expand();
                    tree.SelectedNode = All(startNode.Nodes).FirstOrDefault(n => (string)n.Tag == startId) ?? startNode;
                }
                var chosen = new List<string>();
                form.FormClosing += (s, e) =>
                {
                    var nodes = multiple ? All(tree.Nodes).Where(n => n.Checked) : new[] { tree.SelectedNode }.Where(n => n != null);
                    chosen = nodes.Select(n => n.Tag as string).Where(id => Datasource.Parse(id, out string d, out char k, out int i) && k == wanted).ToList();
                    e.Cancel = form.DialogResult == DialogResult.OK && (chosen.Count == 0 || (box.Visible && box.Text.Trim() == ""));
                };
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return null;
                }
                name = box.Visible ? box.Text.Trim() : name;
                return chosen;
            }
        }

        private static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));
        }

        // Fills a datasource node once, after a login; false when the login fails.
        private static bool Fill(DmsProvider provider, TreeNode dsNode, Regex documentFilter)
        {
            if (dsNode.Nodes.Count != 1 || dsNode.Nodes[0].Text != "")
            {
                return true;
            }
            var connection = provider.ConnectionNamed(dsNode.Text);
            if (connection == null || !connection.Login())
            {
                return false;
            }
            dsNode.Nodes.Clear();
            AddFolders(dsNode.Nodes, Datasource.Load(dsNode.Text), null, documentFilter);
            return true;
        }

        private static void AddFolders(TreeNodeCollection nodes, Datasource ds, XElement parent, Regex documentFilter)
        {
            foreach (var folder in ds.SubFolders(parent))
            {
                var node = nodes.Add((string)folder.Attribute("Name"));
                node.Tag = ds.Id(folder);
                AddFolders(node.Nodes, ds, folder, documentFilter);
                foreach (var doc in ds.Documents(folder).Where(d => documentFilter != null && documentFilter.IsMatch((string)d.Attribute("FileName"))))
                {
                    node.Nodes.Add((string)doc.Attribute("FileName")).Tag = ds.Id(doc);
                }
            }
        }

        // Adds a folder under the selected datasource or folder node.
        private static void NewFolder(TreeNode parentNode)
        {
            string dsName;
            char kind;
            var number = 0;
            var root = parentNode;
            while (root != null && root.Parent != null)
            {
                root = root.Parent;
            }
            var isFolder = parentNode != null && Datasource.Parse(parentNode.Tag as string, out dsName, out kind, out number) && kind == 'F';
            if (root == null || (!isFolder && parentNode != root))
            {
                return;
            }
            root.Expand();
            var ds = Datasource.Load(root.Text);
            var parent = isFolder ? ds.Folder(number) : null;
            var filled = root.Nodes.Count != 1 || root.Nodes[0].Text != "";
            var name = filled ? AskText("New folder", "Name:", "") : null;
            if (string.IsNullOrEmpty(name) || ds.SubFolders(parent).Any(f => (string)f.Attribute("Name") == name))
            {
                return;
            }
            var folder = new XElement("Folder", new XAttribute("Id", ds.NewId()), parent == null ? null : new XAttribute("Parent", number),
                new XAttribute("Name", name));
            ds.Xml.Add(folder);
            ds.Save();
            parentNode.Nodes.Add(name).Tag = ds.Id(folder);
            parentNode.Expand();
        }

        private static Form NewForm(string title, int width, int height)
        {
            var form = new Form
            {
                Text = title, Width = width, Height = height, FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterScreen, MinimizeBox = false, MaximizeBox = false
            };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = width - 190, Top = height - 75, Width = 75 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = width - 105, Top = height - 75, Width = 75 };
            form.Controls.AddRange(new Control[] { ok, cancel });
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            return form;
        }
    }
}
