using System.Diagnostics;
using System.Windows;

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
    public partial class UserMessageProvider : IUserMessageProvider
    {
        public void WriteError(string message, bool visibleForUser = false)
        {
            Trace.TraceError(message);
            if (visibleForUser)
                Notify("Error", message);
        }

        public void WriteWarning(string message, bool visibleForUser = false)
        {
            Trace.TraceWarning(message);
            if (visibleForUser)
                Notify("Warning", message);
        }

        public void WriteInfo(string message, bool visibleForUser = false)
        {
            Trace.TraceInformation(message);
            if (visibleForUser)
                Notify("Info", message);
        }

        public MessageBoxResult MsgBox(string message, string caption, MessageBoxButton btn = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.Hand)
        {
            return MessageBox.Show(message, caption, btn, image);
        }

        /// <summary>
        /// Hands a message to the browser's notifications; type names a NotifyItemType.
        /// </summary>
        partial void Notify(string type, string message);
    }
}
