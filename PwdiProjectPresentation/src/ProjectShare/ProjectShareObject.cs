/*
 * Base class for project share items that builds a slash-separated path by walking Parent links up
 * to a root item, whose path is just its name.
 */
using Bentley.Connect.Client.API.V1;
using Bentley.Connect.Client.API.V1.Interface;
using PwdiProjectPresentation.ConnectClient;
using PwdiProjectPresentation.Messages;
using PwdiProject;
using PwdiProjectPresentation.Utils;

namespace PwdiProjectPresentation.ProjectShare
{
    public abstract class ProjectShareObject : NamedObject
    {
        public ConnectClientAPI ConnectClient { get; protected set; }

        public virtual string Path
        {
            get { return null == Parent ? Name : CombinePathWitnName(Parent.Path); }
        }

        public Folder Parent { get; protected set; }

        public string IdString { get { return Id.ToString(); } }


        protected static string ResolveProjectIdToNameInPath(string path)
        {
            return PwdiProjectPresentation.ConnectClient.ConnectClient.Instance.ResolveProjectIdToNameInPath(path);
        }

        protected string CombinePathWitnName(string path)
        {
            // Example: "Root/" or "Root" with Name "a" both give "Root/a".
            return path.EndsWith("/") ? path + Name : path + "/" + Name;
        }
 

    }
}
