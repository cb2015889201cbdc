namespace IssuesPresentation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media.Imaging;
    using Microsoft.Win32;

    /// <summary>
    /// A ui abstraction for selecting file using the presentation's host ui mechanisms
    /// </summary>
    public interface ISelectFileProvider
    {
        /// <summary>
        /// Select files from the file system
        /// </summary>
        /// <param name="dialogTitle">The displayed title</param>
        /// <param name="fileTypeName">The type of files to select for example "images" or "Text Files"</param>
        /// <param name="allowedExtenstions">Allowed extensions for example [txt;doc;pdf].
        /// The syntax depends on the host ui provider mechanism</param>
        /// <returns>A list of selected file paths or an empty list if not file were selected</returns>
        List<String> SelectFile(String dialogTitle, String fileTypeName, List<String> allowedExtenstions);
    }

    /// <summary>
    /// The default implementation of <c>ISelectFileProvider</c>,
    /// simply invoking the WPF <c>OpenFileDialog</c>
    /// </summary>
    public class DefaultSelectFileProvider : ISelectFileProvider
    {
        public virtual List<string> SelectFile(string dialogTitle, string fileTypeName, List<string> allowedExtenstions)
        {
            // allowedExtenstions must hold at least one entry, because Aggregate throws on an
            // empty list. For example, "Images" with [*.png, *.jpg] gives the filter "Images
            // (*.png,*.jpg)|*.png;*.jpg".
            var dlg = new OpenFileDialog
            {
                Filter = fileTypeName + " (" + allowedExtenstions.Aggregate((a, b) => a + "," + b) + ")|" + allowedExtenstions.Aggregate((a, b) => a + ";" + b),
                Title = dialogTitle
            };

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result.HasValue && result.Value)
            {
                // Multiselect is left at its default of false, so this list holds a single path.
                return dlg.FileNames.ToList();
            }
            // Cancelling or closing the dialog yields an empty list, never null.
            return new List<string>();
        }
    }

    /// <summary>
    /// Models a provider of single images
    /// </summary>
    public interface ImageProvider
    {
        /// <summary>
        /// Gets an indication whether this provider is able to provide images
        /// </summary>
        bool CanProvideImage { get; }

        /// <summary>
        /// Gets the name internally assigned to the image
        /// </summary>
        string ImageName { get; }

        /// <summary>
        /// Gets an instance of the image
        /// </summary>
        /// <returns></returns>
        BitmapImage GetImage();
    }
}
