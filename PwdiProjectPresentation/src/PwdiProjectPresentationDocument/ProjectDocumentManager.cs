/*
 * Holds the one project currently open in the presentation layer and the rules for replacing it.
 * The first OpenProject takes either an ODMA id, which is resolved through the DMS provider into a
 * PwProjectDocument, or any other identifier, which is treated as a ProjectShareDocument. It
 * refreshes the local copy, builds a ProjectDocument and passes it to SelectProject, which closes
 * the previous project and publishes CurrentProject through property-change notification. The
 * ProjectId overload returns early for a project that is already open and reads the local file
 * directly when the DMS is not logged in. DenyChangeProject freezes CurrentProject across all
 * three entry points.
 */
namespace PwdiProjectPresentationDocument
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Windows;

    using PwdiProjectPresentation.ProjectStorage;

    using DmsApi;
    using DmsApi.Interfaces;
    using DmsApi.Storage;

    using PwdiProjectPresentation.Messages;

    using PwdiProjectPresentation;
    using PwdiProjectPresentation.ProjectPresentation;
    using PwdiProjectPresentation.Utils;
    using PwdiProjectPresentationDms;

    /// <summary>
    ///  PressWorks DI project document manager.
    /// </summary>
    public class ProjectDocumentManager : PropertyObservable
    {
        /// <summary>
        /// Can change current project
        /// </summary>
        internal bool DenyChangeProject { get; set; }

        /// <summary>
        ///  PressWorks DI project document manager
        /// </summary>
        public ProjectDocument CurrentProject { get; private set; }

        /// <summary>
        /// Last used project folder odmainid
        /// </summary>
        public string LastUsedProjectFolderOdmaId { get; set; }

        /// <summary>
        /// Open PressWorks DI project
        /// </summary>
        /// <param name="odmaid">Odmaid of project</param>
        /// <param name="list">List of recent projects</param>
        /// <param name="noModalMessages">No modal messages</param>
        public bool OpenProject(string odmaid, RecentListViewModel list = null, bool noModalMessages = false)
        {
            using (new ScopesLogger())
            {
                // While changes are denied nothing is opened. The call reports success only if the
                // requested project is already the current one.
                if (DenyChangeProject)
                {
                    return CurrentProject != null && CurrentProject.Odmaid == odmaid;
                }

                var documentMonikerName = "";
                IProjectDocument document;

                // IsOdmaid chooses the route: DMS documents go through the provider, and anything
                // else is treated as a ProjectShare identifier.
                if (odmaid.IsOdmaid())
                {
                    var connection = Dms.Provider.GetConnectionByDocument(odmaid);

                    // An explicit open is attempted when no logged-in connection for this document
                    // is the active one, or the document is not found. Otherwise the moniker is
                    // built directly below.
                    if (connection == null || !connection.IsLoggedIn || Dms.Provider.ActiveConnection != connection || DmsDocument.FromOdmaid(Dms.Provider, odmaid) == null)
                    {
                        // cache and documentMonikerName are ref arguments that Open fills in;
                        // neither is read afterwards.
                        var cache = true;

                        if (Dms.Provider.Document.Open(odmaid, OpenDocumentMode.ReadOnly, ref documentMonikerName, ref cache) == false)
                        {
                            // The connection is looked up again after a failed open, so the
                            // logged-in check below sees the connection as it stands after the
                            // open attempt.
                            if (connection != null && !connection.IsLoggedIn)
                                connection = Dms.Provider.GetConnectionByDocument(odmaid);

                            // With noModalMessages the error is written without a dialog, and the
                            // recent-list cleanup below is skipped.
                            if (noModalMessages)
                            {
                                Ump.Provider.WriteError(LocalizedStrings.ProjectDocumentManager_OpenProject_Cannot_open_the_project_, true);
                                return false;
                            }
                            // A logged-out connection never prompts removal of the recent entry;
                            // that case falls through to the plain error box.
                            if (connection != null && connection.IsLoggedIn && list != null)
                            {
                                var item = list.Items.FirstOrDefault(i => i.Odmaid == odmaid);
                                if (item != null && MessageBoxResult.Yes == Ump.Provider.MsgBox(
                                        string.Format(LocalizedStrings.ProjectDocumentManager_OpenProject_Cannot_open_the_project_0_Would_you_like_to_remove_it_from_Recent_Projects_list_, item.Moniker),
                                        LocalizedStrings.ProjectDocumentManager_OpenProject_Open_project, MessageBoxButton.YesNo, MessageBoxImage.Error))
                                {
                                    list.RemoveProjectItem(item);
                                }
                                // Once a recent entry has matched, the user has already seen an
                                // error, so the generic message below is skipped whether they
                                // answered Yes or No.
                                if (item != null)
                                    return false;
                            }
                            Ump.Provider.MsgBox(LocalizedStrings.ProjectDocumentManager_OpenProject_Cannot_open_the_project_, LocalizedStrings.ProjectDocumentManager_OpenProject_Open_project, MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }
                    }

                    // Reaching this line means the document resolved through the provider, either
                    // directly or after the explicit Open above.
                    var moniker = DmsDocument.FromOdmaid(Dms.Provider, odmaid);

                    document = new PwProjectDocument(moniker);
                    // This is recorded before the local copy is refreshed, so it changes even if
                    // the open fails later.
                    LastUsedProjectFolderOdmaId = moniker.Folder.OdmaId;
                }
                else
                {
                    document = new ProjectShareDocument(odmaid);
                    HttpStatusCode responceCode;
                    // GetExist reports the HTTP status of the existence check. OK together with a
                    // false result means the server answered but the project is absent; any other
                    // code is a request failure that is described to the user.
                    if (!(document as ProjectShareDocument).GetExist(out responceCode))
                    {
                        if (noModalMessages)
                        {
                            Ump.Provider.WriteError(
                                LocalizedStrings.ProjectDocumentManager_OpenProject_Cannot_open_the_project_,
                                true);
                            return false;
                        }
                        if (list != null)
                        {
                            var item = list.Items.FirstOrDefault(i => i.Odmaid == odmaid);
                            if (item != null)
                            {
                                if (responceCode == HttpStatusCode.OK)
                                {
                                    if (MessageBoxResult.Yes == Ump.Provider.MsgBox(string.Format(LocalizedStrings.ProjectDocumentManager_OpenProject_Cannot_open_the_project_0_Would_you_like_to_remove_it_from_Recent_Projects_list_, item.Moniker), LocalizedStrings.ProjectDocumentManager_OpenProject_Open_project, MessageBoxButton.YesNo, MessageBoxImage.Error))
                                        list.RemoveProjectItem(item);
                                }
                                else
                                {
                                    if (MessageBoxResult.Yes == Ump.Provider.MsgBox(string.Format(LocalizedStrings.ProjectDocumentManager_OpenProject_Cannot_open_the_project_CC__0_Would_you_like_to_remove_it_from_Recent_Projects_list, item.Moniker, responceCode.ToErrorDescription(LocalizedStrings.Project)),
                                            LocalizedStrings.ProjectDocumentManager_OpenProject_Open_project, MessageBoxButton.YesNo, MessageBoxImage.Error))
                                        list.RemoveProjectItem(item);
                                }
                                return false;
                            }
                        }

                        // For example, a 200 with no project gives the NotFound text, while a 404
                        // gives the generic message followed by ToErrorDescription's text for that
                        // code.
                        if (responceCode == HttpStatusCode.OK)
                        {
                            Ump.Provider.MsgBox(LocalizedStrings.ProjectDocumentManager_OpenProject_NotFound,
                                   LocalizedStrings.ProjectDocumentManager_OpenProject_Open_project, MessageBoxButton.OK,
                                   MessageBoxImage.Error);
                        }
                        else
                        {
                            Ump.Provider.MsgBox(LocalizedStrings.ProjectDocumentManager_OpenProject_Cannot_open_the_project_ + "\n" + responceCode.ToErrorDescription(LocalizedStrings.Project),
                                   LocalizedStrings.ProjectDocumentManager_OpenProject_Open_project, MessageBoxButton.OK,
                                   MessageBoxImage.Error);
                        }

                        return false;
                    }

                }

                // Both kinds of document must refresh their local copy. Any status other than OK
                // stops the open before the project file is parsed.
                var result = document.UpdateLocalCopy();
                if (result != HttpStatusCode.OK)
                {
                    if (noModalMessages)
                    {
                        Ump.Provider.WriteError(LocalizedStrings.ProjectDocumentManager_OpenProject_Cannot_open_the_project_ + " " + result.ToErrorDescription(LocalizedStrings.ProjectDocumentManager_OpenProject_Project), true);
                    }
                    else
                    {
                        Ump.Provider.MsgBox(
                            LocalizedStrings.ProjectDocumentManager_OpenProject_Cannot_open_the_project_ + "\n" + result.ToErrorDescription(LocalizedStrings.ProjectDocumentManager_OpenProject_Project),
                            LocalizedStrings.ProjectDocumentManager_OpenProject_Open_project, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    return false;
                }

                try
                {
                    var project = new ProjectDocument(document);
                    // An empty LoadedVersion is treated as an unreadable project and reaches the
                    // corrupted-project message through the catch below.
                    if (string.IsNullOrEmpty(project.Project.LoadedVersion))
                        throw new Exception("Incorrect project format");
                    if (list != null)
                    {
                        // The document is added to the recent list before SelectProject runs, so
                        // it appears there even if SelectProject then refuses it.
                        list.AddProjectDocument(document);
                        if (list.ProjectBrowserViewModel != null)
                            list.ProjectBrowserViewModel.ClearIssuesCmd.Execute(null);
                    }

                    return SelectProject(project);
                }
                catch
                {
                    // Any exception in the try, including ones from the recent list or from
                    // SelectProject, closes the current project, so a failed open leaves no
                    // project selected.
                    CloseCurrentProject();
                    if (noModalMessages)
                    {
                        Ump.Provider.WriteError(LocalizedStrings.ProjectDocumentManager_OpenProject_Project_is_corrupted, true);
                    }
                    else
                    {
                        Ump.Provider.MsgBox(
                            LocalizedStrings.ProjectDocumentManager_OpenProject_Project_is_corrupted,
                            LocalizedStrings.ProjectDocumentManager_OpenProject_Open_project, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }


            // Reached only after the catch has reported a corrupted project.
            return false;
        }

        /// <summary>
        /// Open PressWorks DI project
        /// </summary>
        /// <param name="pid">ProjectId</param>
        /// <param name="noModalMessages">No modal messages</param>
        public bool OpenProject(ProjectId pid, bool noModalMessages = false)
        {
            using (new ScopesLogger())
            {
                if (DenyChangeProject)
                {
                    // The same rule as the other overload: while changes are denied, success means
                    // the requested project is already current.
                    return CurrentProject != null && CurrentProject.Odmaid == pid.Odmaid;
                }

                // A project that is already current is neither reloaded nor refreshed.
                if (CurrentProject != null && CurrentProject.Odmaid == pid.Odmaid)
                    return true;

                // With a DMS session the online path is taken, which refreshes the local copy from
                // the server.
                if (Dms.Provider.IsLoggedIn)
                {
                    return OpenProject(pid.Odmaid, null, noModalMessages);
                }

                // Without a session the local file is used directly. If that file is missing, the
                // online path is still tried and reports its own errors.
                if (!File.Exists(pid.Path))
                    return OpenProject(pid.Odmaid, null, noModalMessages);

                try
                {
                    // Builds the project from the ProjectId itself, skipping UpdateLocalCopy and
                    // the recent list.
                    var project = new ProjectDocument(pid);
                    if (string.IsNullOrEmpty(project.Project.LoadedVersion))
                        throw new Exception("Incorrect project format");

                    return SelectProject(project);
                }
                catch
                {
                    // Unlike the ODMA-id overload, a failure here leaves the current project open.
                    if (noModalMessages)
                    {
                        Ump.Provider.WriteError(LocalizedStrings.ProjectDocumentManager_OpenProject_Cannot_open_the_project, true);
                    }
                    else
                    {
                        Ump.Provider.MsgBox(
                            LocalizedStrings.ProjectDocumentManager_OpenProject_Cannot_open_the_project,
                            LocalizedStrings.ProjectDocumentManager_OpenProject_Open_project, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Select PressWorks DI project
        /// </summary>
        /// <param name="project">Project document</param>
        /// <returns>Success</returns>
        public bool SelectProject(ProjectDocument project)
        {
            using (new ScopesLogger())
            {
                // While changes are denied, a different project is refused only if one is already
                // current. With no current project, the new one is still accepted.
                if ((DenyChangeProject)
                    && (CurrentProject != null && CurrentProject.Odmaid != project.Odmaid))
                    return false;

                if (project.IsDeleted)
                    return false;

                // A project that is not connected is refused when its UpdateProjectOnOpen flag is
                // set; only a connected project can be selected in that case.
                if (!project.IsConnected && project.Project != null && project.Project.UpdateProjectOnOpen)
                    return false;

                // Closing first means listeners get two notifications: one with CurrentProject
                // null, then one with the new project.
                CloseCurrentProject();
                CurrentProject = project;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CurrentProject));
            }

            return true;
        }

        /// <summary>
        /// Close current PressWorks DI project
        /// </summary>
        public void CloseCurrentProject()
        {
            using (new ScopesLogger())
            {
                // Close is called on the outgoing project before the reference is dropped.
                if (CurrentProject != null)
                {
                    CurrentProject.Close();
                }
                CurrentProject = null;
                // The notification is raised even when no project was open, so bindings refresh on
                // every call.
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CurrentProject));
            }
        }

        /// <summary>
        ///     The IFeatureTrackingProvider instance that will be used to track
        ///     features when the user of the component uses them.
        /// </summary>
        public IFeatureTrackingProvider FeatureTracking { get; set; }

        /// <summary>
        /// Both TrackFeature overloads do nothing when no FeatureTracking provider has been
        /// assigned. This one passes null as the id.
        /// </summary>
        internal void TrackFeature(string feature)
        {
            if (FeatureTracking != null)
            {
                FeatureTracking.TrackFeatureUsage(feature, null);
            }
        }

        internal void TrackFeature(string feature, string odmaid)
        {
            if (FeatureTracking != null)
            {
                FeatureTracking.TrackFeatureUsage(feature, odmaid);
            }
        }

        /// <summary>
        ///     The Language used for localization throughout the DLL(set from the host app).
        /// </summary>
        /// <value>
        ///     The culture info.
        /// </value>
        public CultureInfo Culture
        {
            // The culture is stored on LocalizedStrings, not on this instance. Setting it
            // therefore changes the language of every string read from LocalizedStrings, including
            // the folder-role names.
            get { return LocalizedStrings.Culture; }
            set { LocalizedStrings.Culture = value; }
        }
    }
}
