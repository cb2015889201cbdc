using System;
using PwdiProjectPresentation.ProjectPresentation;

namespace PwdiProjectPresentation.Messages
{
    public partial class UserMessageProvider
    {
        /// <summary>
        /// The browser whose notifications show the messages visible for the user; each new
        /// browser sets itself here.
        /// </summary>
        public static ProjectBrowserViewModel Browser { get; set; }

        partial void Notify(string type, string message)
        {
            if (Browser != null)
                Browser.AddNotification(new NotifyItem
                {
                    Type = (NotifyItemType)Enum.Parse(typeof(NotifyItemType), type),
                    Text = message,
                    Time = DateTime.Now
                });
        }
    }
}
