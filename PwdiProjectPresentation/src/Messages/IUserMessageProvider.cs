/*
 * Declares how errors, warnings and information are written out, and how the user is asked
 * something through a message box.
 */
using System.Windows;

namespace PwdiProjectPresentation.Messages
{
    public interface IUserMessageProvider
    {
        void WriteError(string message, bool visibleForUser = false);
        void WriteWarning(string message, bool visibleForUser = false);
        void WriteInfo(string message, bool visibleForUser = false);
        /// <summary>
        /// Callers that omit the button and image get an OK-only box with the Hand icon, which WPF
        /// also names Error and Stop.
        /// </summary>
        MessageBoxResult MsgBox(string message, string caption, MessageBoxButton btn = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.Hand);
    }
}
