/*
 * Packs a project's name, path, odmaid and connected project id into one '|'-separated string, and
 * parses that string back.
 */
using System;

namespace PwdiProjectPresentationDocument
{
    public class ProjectId
    {
        private const char Separator = '|';
        public ProjectId(ProjectDocument p)
        {
            Name = p.Project.Name;
            Path = p.Project.ProjectPath;
            Odmaid = p.Odmaid;
            ConnectedProjectId = p.Project.ConnectProjectId;
        }
        public ProjectId(string id)
        {
            // At least three fields are required. A fourth field is optional, and
            // ConnectedProjectId stays null without it.
            string[] args = id.Split(Separator);
            Name = args[0];
            Path = args[1];
            Odmaid = args[2];
            if (args.Length > 3)
                ConnectedProjectId = args[3];
        }
        public string Name { get; private set; }
        public string Path { get; private set; }
        public string Odmaid { get; private set; }
        public string ConnectedProjectId { get; private set; }
        public string Id
        {
            get
            {
                // A null ConnectedProjectId gives an empty fourth field, e.g. "P|C:\p.prj|id|",
                // which parses back as an empty string rather than null.
                return Name + Separator + Path + Separator + Odmaid + Separator + ConnectedProjectId;
            }
        }
    }
}
