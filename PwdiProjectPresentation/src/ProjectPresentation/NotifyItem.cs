/*
 * Holds one notification entry with its severity, text and time, and turns the severity into an
 * image resource path for display.
 */
using System;

namespace PwdiProjectPresentation.ProjectPresentation
{
    public class NotifyItem
    {
        public NotifyItemType Type { get; set; }
        public string Icon
        {
            get
            {
                // Error, Warning and Info each map to their own image, and any other Type value
                // gives an empty string, so no icon is shown.
                switch (Type)
                {
                    case NotifyItemType.Error:
                        return "/PwdiProjectPresentation;component/Images/Notifycations/error.png";
                    case NotifyItemType.Warning:
                        return "/PwdiProjectPresentation;component/Images/Notifycations/warning.png";
                    case NotifyItemType.Info:
                        return "/PwdiProjectPresentation;component/Images/Notifycations/info.png";
                    default:
                        return "";
                }
            }
        }
        public String Text { get; set; }
        public DateTime Time { get; set; }

    }
}
