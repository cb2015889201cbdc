using DmsApi;
using DmsApi.Dialogs;
using PwdiProjectPresentationDms;

namespace PwdiProjectPresentation
{
    /// <summary>
    /// Choosing where a document the program writes goes
    /// </summary>
    public static class DocumentUtils
    {
        /// <summary>
        /// Returns the local path to write the document to, or null when the user cancelled. When
        /// logged in to the document system, the document is created there, left checked out, and
        /// its id is returned in <paramref name="attachmentOdmaId"/> (the caller deletes or frees
        /// it); otherwise the user picks a local file and the id is null.
        /// </summary>
        public static string SelectDocumentDestination(string defaultName, string extension, string description, out string attachmentOdmaId)
        {
            attachmentOdmaId = null;
            var connection = Dms.Provider.ActiveConnection;
            if (connection != null && connection.IsLoggedIn)
            {
                var format = SaveFormat.FromExtension("." + extension);
                var dialog = new SaveDocumentDialog(Dms.Provider)
                {
                    AllowLocal = false,
                    AllowDSSwitch = true,
                    DefaultFormat = format,
                    SaveFormats = new System.Collections.Generic.List<SaveFormat> { format },
                    Name = defaultName
                };
                if (dialog.ShowDialog() != DmsDialogResult.OK)
                    return null;
                attachmentOdmaId = dialog.SavedDocument.OdmaId;
                return dialog.SavedDocument.ApplicationFilePath;
            }

            var fileDialog = new Microsoft.Win32.SaveFileDialog
            {
                FileName = defaultName,
                DefaultExt = extension,
                Filter = string.Format("{0} (*.{1})|*.{1}", description, extension)
            };
            return fileDialog.ShowDialog() == true ? fileDialog.FileName : null;
        }
    }
}
