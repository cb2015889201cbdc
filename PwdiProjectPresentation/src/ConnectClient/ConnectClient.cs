using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bentley.Connect.Client.API;
using Bentley.Connect.Client.API.V1;
using Bentley.Connect.Client.API.V1.Interface;
using PwdiProjectPresentation.ProjectShare;

namespace PwdiProjectPresentation.ConnectClient
{
    /// <summary>
    /// The program's access to the sign-in service client: the signed-in user, tokens for the
    /// share service and the connected projects.
    /// </summary>
    public class ConnectClient
    {
        private static ConnectClient _instance;
        private readonly ConnectClientAPI _api = new ConnectClientAPI();

        public static ConnectClient Instance
        {
            get { return _instance ?? (_instance = new ConnectClient()); }
        }

        /// <summary>
        /// Raised by RaiseSignInStatusChanged; the argument tells whether a user is signed in.
        /// </summary>
        public event EventHandler<bool> SignInStatusChanged;

        /// <summary>
        /// Empty or null when nobody is signed in.
        /// </summary>
        public string CurrentUserName
        {
            get { return _api.GetUserInformation()?.Username; }
        }

        public bool IsCurrentUserId(string userId)
        {
            var user = _api.GetUserInformation();
            return user != null && string.Equals(user.UserId.ToString(), userId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Null when no token can be had (for example nobody is signed in); the reason is written
        /// as an error.
        /// </summary>
        public string GetSerializedDelegateSecurityToken(string relyingPartyUrl)
        {
            try
            {
                return _api.GetSerializedDelegateSecurityToken(relyingPartyUrl);
            }
            catch (ConnectClientAPIException ex)
            {
                Messages.Ump.Provider.WriteError(ex.GetUserErrorMessage(), true);
                return null;
            }
        }

        /// <summary>
        /// The connected project with that id, or null.
        /// </summary>
        public ProjectInfo GetProjectInfo(string projectId)
        {
            return _api.GetProjects().FirstOrDefault(p => string.Equals(p.Id, projectId, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<IProjectProperty> GetProjectProperties(string projectId)
        {
            return GetProjectInfo(projectId)?.Properties;
        }

        /// <summary>
        /// The share folder with that id in a connected project, or null for an unknown project or
        /// a malformed id. The project's root folder has the project's id and name.
        /// </summary>
        public Folder GetParticularProjectFolder(string connectProjectId, string folderId)
        {
            Guid id;
            var project = GetProjectInfo(connectProjectId);
            if (project == null || !Guid.TryParse(folderId, out id))
                return null;
            return new Folder(connectProjectId, _api, id, folderId == connectProjectId ? project.Name : null, null);
        }

        /// <summary>
        /// "&lt;projectId&gt;/A/B" becomes "&lt;project name&gt;/A/B"; a path of an unknown project
        /// is returned as it is.
        /// </summary>
        public string ResolveProjectIdToNameInPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            var at = path.IndexOf('/');
            var project = GetProjectInfo(at < 0 ? path : path.Substring(0, at));
            return project == null ? path : project.Name + (at < 0 ? "" : path.Substring(at));
        }

        /// <summary>
        /// Lets the user pick a connected project; the given id is preselected. True when one was
        /// picked, and then id and name are the chosen project's.
        /// </summary>
        public bool ChooseProject(string title, int mode, ref string projectId, ref string projectName)
        {
            var projects = _api.GetProjects();
            var current = projectId;
            using (var form = new Form { Text = title, Width = 400, Height = 300, StartPosition = FormStartPosition.CenterScreen })
            {
                var list = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Name" };
                var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                list.Items.AddRange(projects.ToArray<object>());
                list.SelectedItem = projects.FirstOrDefault(p => p.Id == current);
                form.Controls.Add(list);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                if (form.ShowDialog() != DialogResult.OK || list.SelectedItem == null)
                    return false;
                var chosen = (ProjectInfo)list.SelectedItem;
                projectId = chosen.Id;
                projectName = chosen.Name;
                return true;
            }
        }

        public void RaiseSignInStatusChanged(bool signedIn)
        {
            SignInStatusChanged?.Invoke(this, signedIn);
        }
    }
}
