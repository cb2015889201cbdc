// Stands in for the issue-service client's project member.
namespace IssuesProvider.IrsModel
{
    public class ProjectMember
    {
        internal ProjectMember(string email)
        {
            Email = email;
        }

        public string Email { get; }
    }
}
