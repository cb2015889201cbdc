namespace IssuesPresentation.Utils
{
    using System;
    using System.Diagnostics;
    using System.Windows;

    /// <summary>
    /// Severity of a logged message
    /// </summary>
    public enum LogSeverity
    {
        Error,
    }

    /// <summary>
    /// Shows messages to the user and writes them to the trace log
    /// </summary>
    public static class MsgProvider
    {
        /// <summary>
        /// Shows a modal message box on the application's thread
        /// </summary>
        public static MessageBoxResult MsgBox(string message, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            var app = Application.Current;
            if (null != app && !app.Dispatcher.CheckAccess())
                return app.Dispatcher.Invoke(() => MessageBox.Show(message, caption, button, image));
            return MessageBox.Show(message, caption, button, image);
        }

        /// <summary>
        /// Writes the message and the exception to the trace log, and shows the message when <c>showToUser</c> is set
        /// </summary>
        public static void LogMessage(string message, LogSeverity severity, bool showToUser, Exception exception)
        {
            Trace.TraceError("{0}: {1}", message, exception);
            if (showToUser)
                MsgBox(message, LocalizedStrings.Error, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
