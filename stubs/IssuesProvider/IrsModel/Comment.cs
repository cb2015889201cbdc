// Stands in for the issue-service client's comment on an issue.
using System;

namespace IssuesProvider.IrsModel
{
    public class Comment
    {
        public string Text { get; set; }

        public string Author { get; set; }

        public DateTime DateModified { get; set; }
    }
}
