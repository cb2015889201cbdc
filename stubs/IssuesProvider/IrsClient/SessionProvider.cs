// Stands in for the issue-service client's session: a plain sign-in with a fixed user named by a
// setting (ISSUES_PROVIDER_USER, by default the system user name). The user
// is named by the e-mail address under which the projects list their members.
using System;

namespace IssuesProvider.IrsClient
{
    public static class SessionProvider
    {
        private static string _user = IrsStore.Setting("ISSUES_PROVIDER_USER") ?? Environment.UserName;

        /// <summary>
        /// Raised when the user signs in or out.
        /// </summary>
        public static event EventHandler<SignInStatusChangedEventArgs> SignInStatusChanged;

        /// <summary>
        /// The signed-in user, null when signed out. Setting it signs that user in (or out, with
        /// null) and raises <c>SignInStatusChanged</c>.
        /// </summary>
        public static string CurrentUserDisplay
        {
            get { return _user; }
            set
            {
                if (_user == value)
                    return;
                _user = value;
                SignInStatusChanged?.Invoke(null, new SignInStatusChangedEventArgs());
            }
        }
    }

    /// <summary>
    /// Tells subscribers that the signed-in user has changed.
    /// </summary>
    public class SignInStatusChangedEventArgs : EventArgs
    {
    }
}
