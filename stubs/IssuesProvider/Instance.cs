// Stands in for the issue-service client library's instance: the property bag of one object as the
// service stores it.
using System.Collections.Generic;

namespace IssuesProvider
{
    public class Instance
    {
        public Dictionary<string, object> properties { get; set; }
    }
}
