// Stands in for the issue-service client's issue: its property bag, form, comments and
// attachments, kept in the issue's folder as issue.json, comments.json and attachments/<file>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IssuesProvider.IrsClient;

namespace IssuesProvider.IrsModel
{
    public class Issue
    {
        internal const string FileName = "issue.json";

        /// <summary>
        /// A new issue, not yet stored; <c>IrsProject.CreateIssue</c> stores it.
        /// </summary>
        /// <param name="formId">The id of the form the issue is edited with</param>
        public Issue(string subject, string modelName, IrsProject project, string formId)
        {
            if (null == project)
                throw new ArgumentNullException(nameof(project));
            Project = project;
            FormId = formId;
            Instance = new Instance
            {
                properties = new Dictionary<string, object>
                {
                    ["Subject"] = subject,
                    ["ModelName"] = modelName,
                    ["Closed"] = "False",
                    ["Deleted"] = "False",
                }
            };
        }

        internal Issue(IrsProject project, string folder, string formId, Dictionary<string, object> properties)
        {
            Project = project;
            Folder = folder;
            FormId = formId;
            Instance = new Instance { properties = properties };
        }

        internal static Issue Load(IrsProject project, string folder)
        {
            var stored = IrsStore.Json.Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(folder, FileName)));
            return new Issue(project, folder, (string)stored["FormId"], (Dictionary<string, object>)stored["properties"]);
        }

        internal void Write()
        {
            var stored = new Dictionary<string, object> { ["FormId"] = FormId, ["properties"] = Instance.properties };
            File.WriteAllText(Path.Combine(Folder, FileName), IrsStore.Json.Serialize(stored));
        }

        /// <summary>
        /// The issue's folder, null while the issue is not stored.
        /// </summary>
        internal string Folder { get; }

        internal string FormId { get; }

        public IrsProject Project { get; }

        public Instance Instance { get; }

        public FormDefinition FormDefinition => new FormDefinition(FormId);

        public string Subject
        {
            get { return Instance.properties.TryGetValue("Subject", out var subject) ? subject as string : null; }
            set { Instance.properties["Subject"] = value; }
        }

        /// <summary>
        /// Writes the edited properties to the store; false when the issue is not stored (any more).
        /// </summary>
        public bool UpdateServerCopy()
        {
            if (null == Folder || !Directory.Exists(Folder))
                return false;
            try
            {
                Instance.properties["DateModified"] = DateTime.UtcNow.ToString("o");
                Write();
                return true;
            }
            catch
            {
                return false;
            }
        }

        private string CommentsFile => Path.Combine(Folder, "comments.json");

        public IEnumerable<Comment> Comments
        {
            get
            {
                if (null == Folder || !File.Exists(CommentsFile))
                    return new List<Comment>();
                return IrsStore.Json.Deserialize<List<Comment>>(File.ReadAllText(CommentsFile));
            }
        }

        public bool AddComment(string text)
        {
            var comments = Comments.ToList();
            comments.Add(new Comment { Text = text, Author = IrsStore.User, DateModified = DateTime.UtcNow });
            File.WriteAllText(CommentsFile, IrsStore.Json.Serialize(comments));
            return true;
        }

        private string AttachmentsFolder => Path.Combine(Folder, "attachments");

        public IEnumerable<Attachment> Attachments
        {
            get
            {
                if (null == Folder || !Directory.Exists(AttachmentsFolder))
                    return new List<Attachment>();
                return Directory.GetFiles(AttachmentsFolder).OrderBy(f => f, StringComparer.Ordinal)
                    .Select(f => new Attachment(f)).ToList();
            }
        }

        public bool AddAttachment(string fileName, byte[] data)
        {
            Directory.CreateDirectory(AttachmentsFolder);
            File.WriteAllBytes(Path.Combine(AttachmentsFolder, Path.GetFileName(fileName)), data);
            return true;
        }

        public bool RemoveAttachment(Attachment attachment)
        {
            if (!File.Exists(attachment.Path))
                return false;
            File.Delete(attachment.Path);
            return true;
        }
    }
}
