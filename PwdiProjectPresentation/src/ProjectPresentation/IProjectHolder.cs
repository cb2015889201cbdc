/*
 * Declares access to the open project document, its manager, the browser view model and the
 * parameter provider, plus enums for notification kinds and the project source.
 */
using System.Windows;
using PwdiProject;
using PwdiProjectPresentation.Parameters;
using PwdiProjectPresentationDocument;

namespace PwdiProjectPresentation.ProjectPresentation
{
    /// <summary>
    /// IProjectHolder - to be able to access the project document and its manager
    /// </summary>
    public interface IProjectHolder
    {
        ProjectDocument ProjectDocument { get; }
        ProjectDocumentManager ProjectDocManager { get; }
        /// <summary>
        /// obj defaults to null, so the update can be raised without naming an object.
        /// </summary>
        void RaiseCurrentObjectUpdated(NamedObject obj = null);
        ProjectBrowserViewModel ProjectBrowserViewModel { get; }
        IParameterProvider ParameterProvider { get; }
    }

    public enum NotifyItemType
    {
       Info,
       Error,
       Warning
    }

    /// <summary>
    /// This SourceType shares its name with the one in Mappings, so code importing both namespaces
    /// must qualify it; NotSet is zero, the default.
    /// </summary>
    public enum SourceType
    {
        NotSet = 0,
        Connect = 1,
        ProjectWise = 2
    }

}
