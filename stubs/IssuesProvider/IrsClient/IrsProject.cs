// Stands in for the issue-service client's project: its issues and members, kept in the folder
// <root>/<project id>: one folder per issue named by its number, and members.txt with one member
// e-mail address per line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IssuesProvider.IrsModel;

namespace IssuesProvider.IrsClient
{
    public class IrsProject
    {
        private List<Issue> _issues;

        public IrsProject(string id)
        {
            ID = id;
        }

        public string ID { get; }

        /// <summary>
        /// True when the last read of the issues failed.
        /// </summary>
        public bool FailedToLoad { get; private set; }

        internal string Folder => Path.Combine(IrsStore.Root, ID);

        /// <summary>
        /// Makes the next read of <c>AllIssues</c> fetch the issues again.
        /// </summary>
        public void RequestIssues()
        {
            _issues = null;
        }

        public IEnumerable<Issue> AllIssues
        {
            get
            {
                if (null != _issues)
                    return _issues;
                try
                {
                    _ = IrsStore.User;
                    _issues = !Directory.Exists(Folder) ? new List<Issue>() :
                        Directory.GetDirectories(Folder)
                            .Where(d => File.Exists(Path.Combine(d, Issue.FileName)))
                            .Select(d => Issue.Load(this, d)).ToList();
                    FailedToLoad = false;
                }
                catch
                {
                    FailedToLoad = true;
                    throw;
                }
                return _issues;
            }
        }

        /// <summary>
        /// Stores a new issue under the next free number and returns the stored copy with its
        /// number, dates and author; null when it could not be stored.
        /// </summary>
        public Issue CreateIssue(Issue localIssue)
        {
            try
            {
                var user = IrsStore.User;
                Directory.CreateDirectory(Folder);
                var number = Directory.GetDirectories(Folder)
                    .Select(d => int.TryParse(Path.GetFileName(d), out var n) ? n : 0)
                    .DefaultIfEmpty(0).Max() + 1;
                var now = DateTime.UtcNow.ToString("o");
                var properties = new Dictionary<string, object>(localIssue.Instance.properties);
                properties["IdNumber"] = number.ToString();
                properties["DateCreated"] = now;
                properties["DateModified"] = now;
                properties["CreatedByDisplayName"] = user;
                var issue = new Issue(this, Path.Combine(Folder, number.ToString()), localIssue.FormId, properties);
                Directory.CreateDirectory(issue.Folder);
                issue.Write();
                return issue;
            }
            catch
            {
                return null;
            }
        }

        public bool DeleteIssue(Issue issue)
        {
            if (null == issue.Folder || !Directory.Exists(issue.Folder))
                return false;
            Directory.Delete(issue.Folder, true);
            return true;
        }

        /// <summary>
        /// The project's members, by e-mail address in ascending order.
        /// </summary>
        public IEnumerable<ProjectMember> Users
        {
            get
            {
                var file = Path.Combine(Folder, "members.txt");
                if (!File.Exists(file))
                    return new List<ProjectMember>();
                return File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0)
                    .OrderBy(l => l, StringComparer.OrdinalIgnoreCase)
                    .Select(l => new ProjectMember(l)).ToList();
            }
        }
    }
}
