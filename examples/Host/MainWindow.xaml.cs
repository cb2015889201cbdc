using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using IssuesPresentation;
using IssuesProvider.IrsClient;
using PwdiProjectPresentation;
using PwdiProjectPresentation.ProjectPresentation;
using PwdiProjectPresentation.ProjectShare;
using PwdiProjectPresentationDms;
using PwdiProjectPresentationDocument;

namespace Host
{
    /// <summary>
    /// The host's part: points the stand-ins at this machine, shows the project browser and the
    /// issues of the open project's connected project.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly ProjectBrowserViewModel _browser;
        private readonly IssuesListViewModel _issues = new IssuesListViewModel();

        public MainWindow()
        {
            InitializeComponent();

            // A value already set in the environment is kept.
            var data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            KeepOrSet("DMSAPI_ROOT", Path.Combine(data, "dms"));
            KeepOrSet("ISSUES_PROVIDER_ROOT", Path.Combine(data, "issues"));
            PwdiProjectPresentation.Properties.Settings.Default.ProjectShareDiscoveryUrl =
                Environment.GetEnvironmentVariable("PROJECT_SHARE_DISCOVERY_URL") ?? "http://127.0.0.1:5080/WebService/GetUrl";

            Dms.Provider = new DmsApi.DmsProvider();
            ProjectShareAPI.Initialise(null);
            // Set before the first node builds its menu, which asks the observer.
            ObservableCommand.Observer = new HostCommandObserver();

            // No parameter provider: the folder editor then shows that no parameters are available.
            _browser = new ProjectBrowserViewModel(new ProjectDocumentManager(), null, new WindowInteropHelper(this).EnsureHandle())
            {
                ProjectCanBeHostedOnShare = true
            };
            // The browser raises ProjectDocument when a project opens, closes or reloads, and
            // SelectedProjectItem after a change of the connected project.
            _browser.PropertyChanged += (s, e) => ShowIssues();
            browser.ProjectBrowserViewModel = _browser;
            issues.DataContext = _issues;
        }

        private static void KeepOrSet(string variable, string value)
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(variable)))
                Environment.SetEnvironmentVariable(variable, value);
        }

        /// <summary>
        /// Shows the issues of the open project's connected project, none when there is no such project.
        /// </summary>
        private void ShowIssues()
        {
            var id = _browser.ProjectDocument?.Project?.ConnectProjectId;
            if (id != _issues.Project?.ID)
                _issues.Project = string.IsNullOrEmpty(id) ? null : new IrsProject(id);
        }
    }
}
