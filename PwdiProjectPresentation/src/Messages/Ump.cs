using System;
using System.Diagnostics;
using System.Windows;
using PwdiProjectPresentation.ProjectPresentation;

namespace PwdiProjectPresentation.Messages
{
    /// <summary>
    /// The user message provider every part writes to. A host may set its own.
    /// </summary>
    public static class Ump
    {
        public static IUserMessageProvider Provider { get; set; } = new UserMessageProvider();
    }

    /// <summary>
    /// Default provider: message boxes, the trace log, and the messages visible for the user in
    /// the notifications of the project browser.
    /// </summary>
    public class UserMessageProvider : IUserMessageProvider
    {
        /// <summary>
        /// The browser whose notifications show the messages visible for the user; each new
        /// browser sets itself here.
        /// </summary>
        public static ProjectBrowserViewModel Browser { get; set; }

        public void WriteError(string message, bool visibleForUser = false)
        {
            Trace.TraceError(message);
            if (visibleForUser)
                Notify(NotifyItemType.Error, message);
        }

        public void WriteWarning(string message, bool visibleForUser = false)
        {
            Trace.TraceWarning(message);
            if (visibleForUser)
                Notify(NotifyItemType.Warning, message);
        }

        public void WriteInfo(string message, bool visibleForUser = false)
        {
            Trace.TraceInformation(message);
            if (visibleForUser)
                Notify(NotifyItemType.Info, message);
        }

        public MessageBoxResult MsgBox(string message, string caption, MessageBoxButton btn = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.Hand)
        {
            return MessageBox.Show(message, caption, btn, image);
        }

        /// <summary>
        /// Hands a message to the browser's notifications.
        /// </summary>
        private static void Notify(NotifyItemType type, string message)
        {
            if (Browser != null)
                Browser.AddNotification(new NotifyItem { Type = type, Text = message, Time = DateTime.Now });
        }
    }
}
