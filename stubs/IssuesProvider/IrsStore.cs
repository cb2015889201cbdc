// Stands in for the issue service itself: where the replacement keeps its data and how it reads
// its settings. Every setting is an environment variable.
using System;
using System.IO;
using System.Web.Script.Serialization;

namespace IssuesProvider
{
    internal static class IrsStore
    {
        internal static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        /// <summary>
        /// The folder that holds one folder per project (ISSUES_PROVIDER_ROOT),
        /// by default IssuesProvider under the local application data folder.
        /// </summary>
        internal static string Root
        {
            get
            {
                return Setting("ISSUES_PROVIDER_ROOT")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IssuesProvider");
            }
        }

        internal static string Setting(string variable)
        {
            var value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// The signed-in user; the service answers no request while nobody is signed in.
        /// </summary>
        internal static string User
        {
            get
            {
                var user = IrsClient.SessionProvider.CurrentUserDisplay;
                if (null == user)
                    throw new InvalidOperationException("Not signed in to the issue service.");
                return user;
            }
        }
    }
}
