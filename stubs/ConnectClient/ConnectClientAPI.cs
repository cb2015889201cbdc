// Stands in for the sign-in service client (V1 API). It is a plain local replacement:
// - the signed-in user is CONNECT_USER_ID (a GUID) and CONNECT_USER_NAME from the environment;
//   without them nobody is signed in;
// - a delegate token is "userId|userName" in base64, which the local share service reads;
// - the connected projects come from the JSON file named by CONNECT_PROJECTS_FILE
//   (default: connect-projects.json beside this assembly).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;
using Bentley.Connect.Client.API.V1.Interface;

namespace Bentley.Connect.Client.API.V1
{
    public class ConnectClientAPI
    {
        public UserInformation GetUserInformation()
        {
            Guid id;
            var name = Environment.GetEnvironmentVariable("CONNECT_USER_NAME");
            if (string.IsNullOrEmpty(name) || !Guid.TryParse(Environment.GetEnvironmentVariable("CONNECT_USER_ID"), out id))
                return null;
            return new UserInformation { UserId = id, Username = name };
        }

        public string GetSerializedDelegateSecurityToken(string relyingPartyUri)
        {
            var user = GetUserInformation();
            if (user == null)
                throw new ConnectClientAPIException("NotSignedIn", "No user is signed in");

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(user.UserId + "|" + user.Username));
        }

        public List<ProjectInfo> GetProjects()
        {
            var file = Environment.GetEnvironmentVariable("CONNECT_PROJECTS_FILE");
            if (string.IsNullOrEmpty(file))
                file = Path.Combine(Path.GetDirectoryName(typeof(ConnectClientAPI).Assembly.Location), "connect-projects.json");
            return new JavaScriptSerializer().Deserialize<List<ProjectInfo>>(File.ReadAllText(file));
        }
    }

    public class UserInformation
    {
        public Guid UserId { get; set; }
        public string Username { get; set; }
    }

    public class ProjectInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<ProjectProperty> Properties { get; set; }
    }

    public class ProjectProperty : IProjectProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public bool Display { get; set; }
    }
}
