// Stands in for the issue-service client's schema map: the type of each issue property that is
// not a string.
using System;
using System.Collections.Generic;

namespace IssuesProvider.IrsModel
{
    public static class SchemaTypesMap
    {
        public static Dictionary<string, Type> PropNameToType = new Dictionary<string, Type>
        {
            ["Issue.Closed"] = typeof(bool),
            ["Issue.Deleted"] = typeof(bool),
            ["Issue.DateCreated"] = typeof(DateTime),
            ["Issue.DateModified"] = typeof(DateTime),
        };
    }
}
