using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using IssuesPresentation.Utils;
using IssuesProvider;
using IssuesProvider.IrsClient;
using IssuesProvider.IrsModel;

namespace IssuesPresentation
{
	public class IssuesListViewModel : PropertyObservable
	{
		#region Fields

		/// <summary>
		/// Reference to the project that holds the issues
		/// </summary>
		IrsProject _project;

		/// <summary>
		/// Indicates whether the filter textbox should be displayed
		/// </summary>
		bool _showFilters;

		/// <summary>
		/// Checkmark indicating whether to show the closed issues (defaults to false)
		/// </summary>
		bool _showClosedIssues;

		/// <summary>
		/// Checkmark indicating whether to show the opened issues (defaults to false)
		/// </summary>
		bool _showOpenedIssues;

		/// <summary>
		/// Checkmark signifying whether to show all the issues (defaults to true)
		/// </summary>
		bool _showAllIssues;

		/// <summary>
		/// Checkmark signifying whether to show only my open issues
		/// </summary>
		bool _showMyIssues;

		/// <summary>
		/// Text to filter issues by the "ID" column
		/// </summary>
		string _idFilter;

		/// <summary>
		/// Text to filter issues by the "Subject" column
		/// </summary>
		string _subjectFilter;

		/// <summary>
		/// Text to filter issues by the "Model" column
		/// </summary>
		string _modelFilter;

		/// <summary>
		/// Text to filter issues by the "Status (open/closed)" column
		/// </summary>
		string _statusFilter;

		/// <summary>
		/// Text to filter issues by the "Assigned to" column
		/// </summary>
		string _assignedToFilter;

		/// <summary>
		/// Text to filter issues by the "Created by" column
		/// </summary>
		string _createdByFilter;

		/// <summary>
		/// Text to filter issues by the "Created on" column
		/// </summary>
		string _createdOnFilter;

		/// <summary>
		/// Text to filter issues by the "Modified on" column
		/// </summary>
		string _dateModifiedFilter;

		/// <summary>
		/// Text to filter issues by the "Priority" column
		/// </summary>
		string _priorityFilter;

		/// <summary>
		/// Reference to the current app
		/// </summary>
		Application _app;

		/// <summary>
		/// Reference to the data grid in view
		/// </summary>
		System.Windows.Controls.DataGrid _issuesDataGrid;

		/// <summary>
		/// Source collectionview that binds to the data grid
		/// </summary>
		ICollectionView _dataGridCollection;

		/// <summary>
		/// Indicates whether data is being retrieved from the server
		/// </summary>
		bool _isloading;

		/// <summary>
		/// Provider for the image icon in the right side of the bar
		/// </summary>
		ImageProvider _imageProvider;

		/// <summary>
		/// Checkmark indicating if the "preview panel" 
		/// (the one that displays details for the selected issue) should be visible
		/// </summary>
		bool _showDetails;

		/// <summary>
		/// Reference to the issue in the grid that is currently selected
		/// </summary>
		IssueViewModel _selectedIssue;

		/// <summary>
		/// Provider to select a file on the system when uploading
		/// attachments in an issue
		/// </summary>
		ISelectFileProvider _selectFileProvider;

		/// <summary>
		/// The user-friendly display 
		/// of the currently logged in user
		/// </summary>
		string _currentUserFullName;

		/// <summary>
		/// Command that is associated to the reload toolbar button
		/// </summary>
		ObservableCommand _reloadCmd;

		/// <summary>
		/// Command that is associated to the create issue toolbar button
		/// </summary>
		ObservableCommand _createIssueCmd;

		/// <summary>
		/// Collection of issues model
		/// </summary>
		ObservableCollection<IssueViewModel> _issues;

		/// <summary>
		/// Checkmark indicating whether to use the big icons
		/// or smaller icons to display the issues
		/// </summary>
		bool _largeIcons;

		/// <summary>
		/// Smaller hack to bypass the fact that the second tab is not visible
		/// even though the first one's IsSelected = false
		/// </summary>
		bool _attachments;

		/// <summary>
		/// Smaller hack to bypass the fact that the second tab is not visible
		/// even though the first one's IsSelected = false
		/// </summary>
		bool _properties;

		/// <summary>
		/// Smaller hack to bypass the fact that the second tab is not visible
		/// even though the first one's IsSelected = false
		/// </summary>
		bool _comments;

		/// <summary>
		/// This is an explicit flag to let the UI know if loading data has failed
		/// This also means failures to start a session or refresh the session
		/// </summary>
		bool _failed;
		#endregion

		#region Constructor

		public IssuesListViewModel()
		{
			// Issues and both commands are created on the application dispatcher thread, because
			// ObservableCollection change notifications are tied to the thread that owns the bound
			// grid.
			CurrentApp.Dispatcher.Invoke(() =>
			{
				Issues = new ObservableCollection<IssueViewModel>();

				ReloadCmd = new ObservableCommand(ReloadCmdCanExecute, ReloadCmdExecute, this, CommandIds.Reload);
				CreateIssueCmd = new ObservableCommand(CreateIssueCmdCanExecute, CreateIssueCmdExecute, this, CommandIds.CreateIssue);
			});

			// Defaults to showing every issue; the other three checkmarks start false, so
			// FilterItem applies no open/closed rule until the user picks one.
			ShowAllIssues = true;
			// The properties tab starts selected so the preview panel opens on it.
			PropertiesSelected = true;

			// The handler keeps this instance reachable from SessionProvider for as long as that
			// subscription stays in place.
			SessionProvider.SignInStatusChanged += SessionProvider_SignInStatusChanged;

			SelectFileProvider = new DefaultSelectFileProvider();
		}

		void SessionProvider_SignInStatusChanged(object sender, SignInStatusChangedEventArgs e)
		{
			// Session expires
			// Sign-out
			// Sign-in

			if (null != _project)
			{
				// A project whose last load failed is rebuilt from its ID before reloading, so the
				// fresh session starts from a new IrsProject instead of the failed one's state.
				if (_project.FailedToLoad)
					_project = new IrsProject(_project.ID);

				// Runs for session expiry, sign-out and sign-in alike; DoLoading refreshes
				// CurrentUserFullName, which the "my issues" filter and count compare against.
				DoLoading();
			}
		}

		#endregion

		#region Properties and Commands

		/// <summary>
		/// Reference to the data grid in view
		/// </summary>
		internal System.Windows.Controls.DataGrid IssuesDataGrid
		{
			get { return _issuesDataGrid; }
			set { _issuesDataGrid = value; }
		}

		/// <summary>
		/// The image provider for the side icon in the Issues tab view
		/// </summary>
		public ImageProvider ImageProvider
		{
			get { return _imageProvider; }
			set { _imageProvider = value; }
		}

		/// <summary>
		/// The objec tthat will provide a custom dialog
		/// for selecting files to be added as attachments
		/// </summary>
		public ISelectFileProvider SelectFileProvider
		{
			get { return _selectFileProvider; }
			set { _selectFileProvider = value; }
		}

		/// <summary>
		/// The user-friendly display
		/// of the currently logged in user
		/// </summary>
		string CurrentUserFullName
		{
			get { return _currentUserFullName; }
			set { _currentUserFullName = value; }
		}

		/// <summary>
		/// The project to bind issues from
		/// </summary>
		public IrsProject Project
		{
			get { return _project; }
			set
			{
				// No need to reload anything
				if (_project == value)
					return;

				// Sets the project (even if it is a null value) so we can clear the issues grid
				_project = value;

				// Go and get the actual data (this is async)
				DoLoading();

				// Tell the framework this property has changed
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Project));

				// Depends on the projects property
				// So it must be fired as well
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ProjectNotLoaded));
			}
		}

		// Show when the project is being loaded
		public bool ProjectNotLoaded
		{
			// True when there is no project, or when the project has not failed, and nothing is
			// loading; a failed load with a project set makes it false.
			get { return (null == _project || !FailedToLoad) && !IsLoading; }
		}

		/// <summary>
		/// Allows the target backend to tell the front-end
		/// that it couldn't retrieve data
		/// </summary>
		public bool FailedToLoad
		{
			get { return _failed; }
			set { _failed = value; }
		}

		/// <summary>
		/// Command that is bound to reload the issues
		/// </summary>
		public ObservableCommand ReloadCmd
		{
			get { return _reloadCmd; }
			set { _reloadCmd = value; }
		}

		/// <summary>
		/// Command that is bound to create a new issue
		/// </summary>
		public ObservableCommand CreateIssueCmd
		{
			get { return _createIssueCmd; }
			set { _createIssueCmd = value; }
		}
		#endregion

		#region Command Methods
		/// <summary>
		/// Command that tries to reload issues from the server (async)
		/// </summary>
		/// <param name="parameter"></param>
		public void ReloadCmdExecute(object parameter)
		{
			// Dont reload while it's loading
			if (IsLoading) return;

			// Ask for new data (without a project, DoLoading only clears the list)
			_project?.RequestIssues();

			// DoLoading returns at once while IsLoading is true, so the guard above and this call
			// together keep a single background load running.
			DoLoading();
		}

		/// <summary>
		/// Determines whether the load command can be executed or not
		/// </summary>
		/// <param name="parameter"></param>
		/// <returns></returns>
		public bool ReloadCmdCanExecute(object parameter)
		{
			return !IsLoading;
		}
		#endregion

		#region Filters
		/// <summary>
		/// Indicates whether the filter textbox should be displayed
		/// </summary>
		public bool ShowFilters
		{
			get { return _showFilters; }
			set
			{
				if (_showFilters == value)
					return;

				_showFilters = value;

				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ShowFilters));

				// On show, try to reset the filters values
				// On hide, try to reset the filters values as well
				IdFilter = "";
				// Each filter setter calls RefreshFilter itself, so clearing nine filters
				// refreshes the view up to nine times before the final refresh below.
				SubjectFilter = "";
				ModelFilter = "";
				StatusFilter = "";
				CreatedByFilter = "";
				CreatedOnFilter = "";
				DateModifiedFilter = "";
				PriorityFilter = "";
				AssignedToFilter = "";

				// Needed even when every filter was already empty, because FilterItem skips all
				// text filters while ShowFilters is false and the visibility change alone alters
				// the result.
				RefreshFilter();
			}
		}

		/// <summary>
		/// Checkmark indicating whether to show the closed issues (defaults to false)
		/// </summary>
		public bool ShowClosedIssues
		{
			get { return _showClosedIssues; }
			set
			{
				if (_showClosedIssues == value)
					return;

				_showClosedIssues = value;

				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ShowClosedIssues));

				RefreshFilter();
			}
		}

		/// <summary>
		/// Checkmark indicating whether to show the opened issues (defaults to false)
		/// </summary>
		public bool ShowOpenedIssues
		{
			get { return _showOpenedIssues; }
			set
			{
				if (_showOpenedIssues == value)
					return;

				_showOpenedIssues = value;

				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ShowOpenedIssues));

				RefreshFilter();
			}
		}

		/// <summary>
		/// Checkmark signifying whether to show all the issues (defaults to true)
		/// </summary>
		public bool ShowAllIssues
		{
			get { return _showAllIssues; }
			set
			{
				if (_showAllIssues == value)
					return;

				_showAllIssues = value;

				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ShowAllIssues));

				RefreshFilter();
			}
		}

		/// <summary>
		/// Checkmark signifying whether to show only my opened issues
		/// </summary>
		public bool ShowMyOpenIssues
		{
			get { return _showMyIssues; }
			set
			{
				if (_showMyIssues == value)
					return;

				_showMyIssues = value;

				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ShowMyOpenIssues));

				RefreshFilter();
			}
		}

		/// <summary>
		/// Text to filter issues by the "ID" column
		/// </summary>
		public string IdFilter
		{
			get { return _idFilter; }
			set
			{
				if (_idFilter == value)
					return;

				_idFilter = value;

				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IdFilter));

				RefreshFilter();
			}
		}

		/// <summary>
		/// Text to filter issues by the "Subject" column
		/// </summary>
		public string SubjectFilter
		{
			get { return _subjectFilter; }
			set
			{
				if (_subjectFilter == value)
					return;

				_subjectFilter = value;

				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => SubjectFilter));

				RefreshFilter();
			}
		}

		/// <summary>
		/// Text to filter issues by the "Model" column
		/// </summary>
		public string ModelFilter
		{
			get { return _modelFilter; }
			set
			{
				if (_modelFilter == value)
					return;

				_modelFilter = value;

				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ModelFilter));

				RefreshFilter();
			}
		}

		/// <summary>
		/// Text to filter issues by the "Status (open/closed)" column
		/// </summary>
		public string StatusFilter
		{
			get { return _statusFilter; }
			set
			{
				if (_statusFilter == value)
					return;

				_statusFilter = value;

				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => StatusFilter));

				RefreshFilter();
			}
		}

		/// <summary>
		/// Text to filter issues by the "Assigned to" column
		/// </summary>
		public string AssignedToFilter
		{
			get { return _assignedToFilter; }
			set
			{
				if (_assignedToFilter == value)
					return;

				_assignedToFilter = value;

				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => AssignedToFilter));

				RefreshFilter();
			}
		}


		/// <summary>
		/// Text to filter issues by the "CreatedBy" column
		/// </summary>
		public string CreatedByFilter
		{
			get { return _createdByFilter; }
			set
			{
				if (_createdByFilter == value)
					return;

				_createdByFilter = value;

				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CreatedByFilter));

				RefreshFilter();
			}
		}


		/// <summary>
		/// Text to filter issues by the "CreatedOn" column
		/// </summary>
		public string CreatedOnFilter
		{
			get { return _createdOnFilter; }
			set
			{
				if (_createdOnFilter == value)
					return;

				_createdOnFilter = value;

				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CreatedOnFilter));

				RefreshFilter();
			}
		}

		/// <summary>
		/// Text to filter issues by the "Modified on" column
		/// </summary>
		public string DateModifiedFilter
		{
			get { return _dateModifiedFilter; }
			set
			{
				if (_dateModifiedFilter == value)
					return;

				_dateModifiedFilter = value;

				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => DateModifiedFilter));

				RefreshFilter();
			}
		}

		/// <summary>
		/// Text to filter issues by the "Priority" column
		/// </summary>
		public string PriorityFilter
		{
			get { return _priorityFilter; }
			set
			{
				if (_priorityFilter == value)
					return;

				_priorityFilter = value;

				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => PriorityFilter));

				RefreshFilter();
			}
		}

		/// <summary>
		/// Refreshes the filter of the datagrid
		/// </summary>
		public void RefreshFilter()
		{
			// The view exists only after the first successful load, so filter changes made before
			// then have nothing to refresh.
			if (null != _dataGridCollection)
				_dataGridCollection.Refresh();
		}

		#endregion

		#region Data Loading
		/// <summary>
		/// WARNING: THIS SMELLS LIKE A GUILTY PROPERTY
		/// </summary>
		internal Application CurrentApp
		{
			get
			{
				// Falls back to creating an Application when none exists, so code running without
				// a WPF host still has a Dispatcher to invoke on.
				if (null == _app)
					_app = Application.Current == null ? new Application() : Application.Current;

				return _app;
			}
		}

		/// <summary>
		/// Retrieves the issues from the project, and populates (async)
		/// the issues data grid
		/// RESTRICTION: The project should already be set here for the 
		/// loading to work
		/// </summary>
		void DoLoading()
		{
			// Forget the current user if we have no project
			if (null == _project)
			{
				// Without a project there is nothing to load; clearing the user name keeps
				// MyIssues and the "my issues" filter from matching a stale user.
				CurrentUserFullName = null;

				// The previous project's issues and counts go as well
				CurrentApp.Dispatcher.Invoke(() => Issues.Clear());
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => OpenedIssues));
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ClosedIssues));
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MyIssues));

				return;
			}

			// Dont try to load more than once
			if (IsLoading) return;

			// Get the current user display string
			CurrentUserFullName = SessionProvider.CurrentUserDisplay;

			// Specify that we are loading
			IsLoading = true;

			// Clearing happens synchronously on the UI thread before the background task starts,
			// so the grid is empty while loading.
			CurrentApp.Dispatcher.Invoke(() =>
			{
				// Ensure we have no items
				Issues.Clear();
			});

			// Update the properties
			OnPropertyChanged(PropertySupport.ExtractPropertyName(() => OpenedIssues));
			// Counts are raised right after the clear so the UI shows zero during loading, and
			// raised again when loading finishes.
			OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ClosedIssues));
			OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MyIssues));

			// jump into another thread and query the results
			// then come back to this thread and update the UI
			Task.Factory.StartNew(() =>
			{
				// Any exception inside is swallowed and only reported through FailedToLoad; the
				// final block below still runs, so IsLoading is always reset.
				try
				{
					// This collection is mapped to a different thread
					// Currently it does not support multi-thread access
					// We must prepare it here, and scroll back to the "main" thread to update it
					IEnumerable<IssueViewModel> issueModels = _project.AllIssues.Select(
						issue => new IssueViewModel(issue, this));

					// The observable properties must be updated on the main thread
					// because extensive use of reflection inside dependency objects
					// causes a cross-thread exception
					CurrentApp.Dispatcher.Invoke(() =>
					{
						// Ensure we are on the <main> thread
						Issues.Clear();

						// The query runs lazily here on the UI thread, since Select only builds
						// the sequence; each IssueViewModel is created while enumerating inside
						// this Invoke, not on the background task.
						foreach (IssueViewModel issue in issueModels)
							Issues.Add(issue);

						// Create a default view on the collection
						_dataGridCollection = CollectionViewSource.GetDefaultView(Issues);

						// Sort by creation date
						_dataGridCollection.SortDescriptions.Add(
							new SortDescription("DateCreated",
								ListSortDirection.Descending));

						// Set the filtering criteria
						_dataGridCollection.Filter =
							FilterItem;

						// Finally bind the data grid to the source collection
						IssuesDataGrid.ItemsSource = _dataGridCollection;
					});

					// Only reached when the dispatcher callback completed without throwing; any
					// exception from AllIssues, the view setup or a null IssuesDataGrid lands in
					// the catch and sets FailedToLoad instead.
					FailedToLoad = false;
				}
				catch
				{
					// Remember to tell the UI that it failed
					FailedToLoad = true;
				}

				// Finished loading
				CurrentApp.Dispatcher.Invoke(() =>
				{
					// The "view model's" properties must be updated on the main thread
					// because extensive use of reflection inside dependency objects
					// causes a cross-thread exception
					OnPropertyChanged(PropertySupport.ExtractPropertyName(() => OpenedIssues));
					OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ClosedIssues));
					OnPropertyChanged(PropertySupport.ExtractPropertyName(() => MyIssues));

					// Also: we need to alert the UI that "FailedToLoad" has changed
					OnPropertyChanged(PropertySupport.ExtractPropertyName(() => FailedToLoad));

					// IsLoading is cleared only after the counts and FailedToLoad are announced,
					// so bindings that show the grid again read the final numbers rather than the
					// cleared list.
					IsLoading = false;

					// Update the commands as well
					ReloadCmd.RaiseCanExecuteChanged();
					CreateIssueCmd.RaiseCanExecuteChanged();
				});
			});
		}

		/// <summary>
		/// The grid's filtering methods
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		public bool FilterItem(object o)
		{
			// Returning false hides any row that is not an IssueViewModel.
			IssueViewModel item = o as IssueViewModel;

			// all grid items are of this kind
			// it's just a safe check
			if (item == null)
				return false;

			// Open/closed issues filtering rules should always prevail over the individual column's filter
			if (ShowClosedIssues)
				if (!item.Closed)
					return false;

			// These checks are independent, so with ShowClosedIssues and ShowOpenedIssues both set
			// no issue passes.
			if (ShowOpenedIssues)
				if (item.Closed)
					return false;

			// Matches by exact, case-sensitive equality with the display name; a null
			// CurrentUserFullName only matches issues whose AssignedTo is also null.
			if (ShowMyOpenIssues)
				if (item.Closed || item.AssignedTo != CurrentUserFullName)
					return false;

			// Text filters may be triggered if one of the filter boxes is visible
			if (!ShowFilters)
				return true;

			// Explicit "is it blank" checking was done because otherwise all the filters would stop working
			// when trying to filter one fields that are null

			if (!string.IsNullOrEmpty(ModelFilter))
				if (string.IsNullOrEmpty(item.Model) || item.Model.IndexOf(ModelFilter, StringComparison.CurrentCultureIgnoreCase) == -1)
					return false;

			// Each text filter is a case-insensitive substring match in the current culture; for
			// example "bug" matches a subject "Login Bug fix". An empty filter matches every row,
			// while a set filter hides rows whose field is null or empty.
			if (!string.IsNullOrEmpty(SubjectFilter))
				if (string.IsNullOrEmpty(item.Subject) || item.Subject.IndexOf(SubjectFilter, StringComparison.CurrentCultureIgnoreCase) == -1)
					return false;

			if (!string.IsNullOrEmpty(IdFilter))
				if (string.IsNullOrEmpty(item.ID) || item.ID.IndexOf(IdFilter, StringComparison.CurrentCultureIgnoreCase) == -1)
					return false;

			// The status is matched against the converted open/closed text rather than the
			// boolean, so partial words typed by the user work.
			if (!string.IsNullOrEmpty(StatusFilter))
				if (ClosedBoolToOpenClosedConverter.Convert(item.Closed).IndexOf(StatusFilter, StringComparison.CurrentCultureIgnoreCase) == -1)
					return false;

			if (!string.IsNullOrEmpty(CreatedByFilter))
				if (string.IsNullOrEmpty(item.CreatedBy) || item.CreatedBy.IndexOf(CreatedByFilter, StringComparison.CurrentCultureIgnoreCase) == -1)
					return false;

			// Dates are compared as the current culture's short date string, so the same filter
			// text can match differently under another locale.
			if (!string.IsNullOrEmpty(CreatedOnFilter))
				if (item.DateCreated.ToShortDateString().IndexOf(CreatedOnFilter, StringComparison.CurrentCultureIgnoreCase) == -1)
					return false;

			if (!string.IsNullOrEmpty(DateModifiedFilter))
				if (item.DateModified.ToShortDateString().IndexOf(DateModifiedFilter, StringComparison.CurrentCultureIgnoreCase) == -1)
					return false;

			if (!string.IsNullOrEmpty(PriorityFilter))
				if (string.IsNullOrEmpty(item.Priority) || item.Priority.IndexOf(PriorityFilter, StringComparison.CurrentCultureIgnoreCase) == -1)
					return false;

			if (!string.IsNullOrEmpty(AssignedToFilter))
				if (string.IsNullOrEmpty(item.AssignedTo) || item.AssignedTo.IndexOf(AssignedToFilter, StringComparison.CurrentCultureIgnoreCase) == -1)
					return false;

			// A row is shown only when every active filter matches; filters combine with AND.
			return true;
		}

		/// <summary>
		/// Collection of issues model
		/// </summary>
		public ObservableCollection<IssueViewModel> Issues
		{
			get
			{
				return _issues;
			}
			set { _issues = value; }
		}

		/// <summary>
		/// Indicates whether data is being retrieved from the server
		/// </summary>
		public bool IsLoading
		{
			get { return _isloading; }
			set
			{
				if (_isloading == value) return;

				_isloading = value;

				// ShowIssuesList is derived from IsLoading and must be raised together with it.
				OnPropertyChanged(PropertySupport.ExtractPropertyName(
					() => IsLoading));

				OnPropertyChanged(PropertySupport.ExtractPropertyName(
					() => ShowIssuesList));

				// Update again the commands UI
				CurrentApp.Dispatcher.Invoke(() =>
				{
					// Update the commands as well
					ReloadCmd.RaiseCanExecuteChanged();
					// The setter is called from the background task as well as the UI thread, so
					// command state is always raised through the dispatcher.
					CreateIssueCmd.RaiseCanExecuteChanged();
				});
			}
		}

		public bool ShowIssuesList
		{
			get { return !IsLoading; }
		}

		public int OpenedIssues
		{
			// These counts cover the whole collection, ignoring the grid's current filter.
			get { return Issues.Count(i => !i.Closed); }
		}

		public int ClosedIssues
		{
			get { return Issues.Count(i => i.Closed); }
		}

		public int MyIssues
		{
			get
			{
				// Uses the same open-and-assigned-to-me rule as the ShowMyOpenIssues filter, so
				// the count matches what that filter shows.
				return Issues.Count(i =>
					!i.Closed && i.AssignedTo == CurrentUserFullName);
			}
		}

		#endregion

		#region Create Issue

		/// <summary>
		/// Command to create a new issue
		/// </summary>
		/// <param name="parameter"></param>
		public void CreateIssueCmdExecute(object parameter)
		{
			Issue issue;

			try
			{
				// Construction failure is reported to the user and the command ends without
				// opening the editor.
				issue = new Issue("Subject 1", "Model 1", Project, "9440f41672f43959384b8f6529dcdd9af1229331");
			}
			catch
			{
				MsgProvider.MsgBox(
					LocalizedStrings.IssuesListViewModel_CreateIssueCmdExecute_Failed_to_create_the_issue_,
					LocalizedStrings.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Error);

				return;
			}

			// Validate the command, and read the issue's people, tags, etc.
			if (null != ObservableCommand.Observer)
				if (!ObservableCommand.Observer.InitialiseParameter(CreateIssueCmd, issue))
					return;

			// We need to generate a view model
			// To display within the dialog
			IssueViewModel vmodel = new IssueViewModel(issue, this);
			// Marks the view model as unsaved; EditIssue is expected to clear IsNew once the issue
			// is actually created.
			vmodel.IsNew = true;

			// Ask the user to edit the issue and wait for answer
			vmodel.EditIssue();

			// IsNew still true means the user cancelled or saving did not happen, so no reload is
			// requested.
			if (vmodel.IsNew == false)
			{
				// Reload goes through ReloadCmdExecute so the request for fresh issues and the
				// loading guard both apply.
				ReloadCmdExecute(null);
			}
		}

		/// <summary>
		/// Determines whether the create issue command can be executed or not
		/// </summary>
		public bool CreateIssueCmdCanExecute(object parameter)
		{
			return !IsLoading;
		}
		#endregion

		#region Command Events

		/// <summary>
		/// Indicates whether the small icon menu item should be checked
		/// </summary>
		public bool SmallIcons
		{
			get { return !LargeIcons; }
		}

		/// <summary>
		/// Indicates whether the large icon menu item should be checked
		/// </summary>
		public bool LargeIcons
		{
			get { return _largeIcons; }
			set { _largeIcons = value; }
		}
		#endregion

		#region Command Availability

		/// <summary>
		/// This updates the commands of the object and each of its issues
		/// </summary>
		public void UpdateCommandsAvailability()
		{
			// Event to UI thread call
			// These can be used to block execution of more than 1 external tool
			ReloadCmd.RaiseCanExecuteChanged();
			// Commands are raised here on the calling thread, the per-issue loop below as well:
			// the bound controls accept the notification only on their own thread.
			CreateIssueCmd.RaiseCanExecuteChanged();

			// Issues only return default context menu items
			// or consistent lists, so it's okay to do this iteration once
			// and then only update the commands
			Issues.ToList().ForEach(issue =>
			{
				// Because issues base the commands on parameters only
				// the command themselves stay the same
				issue.ContextMenuItems
					.Where(itm => itm.ItemCommand != null)
					.ToList()
					.ForEach(itm => itm.ItemCommand.RaiseCanExecuteChanged());
			});
		}
		#endregion

		#region Details Preview
		public bool ShowDetails
		{
			get { return _showDetails; }
			set
			{
				if (_showDetails == value)
					return;

				_showDetails = value;

				// Notify UI
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ShowDetails));

				// DetailsVisibility is derived from ShowDetails, so both notifications are needed
				// for the grid's row details to follow the checkmark.
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => DetailsVisibility));
			}
		}

		public DataGridRowDetailsVisibilityMode DetailsVisibility
		{
			get
			{
				// Maps the checkmark onto the grid's row details mode: true shows the preview,
				// false collapses it.
				return ShowDetails ? DataGridRowDetailsVisibilityMode.Visible : DataGridRowDetailsVisibilityMode.Collapsed;
			}
		}

		public bool AttachmentsSelected
		{
			get { return _attachments; }
			// These three flags raise no change notification; the view only reads them when it
			// binds.
			set { _attachments = value; }
		}

		public bool PropertiesSelected
		{
			get { return _properties; }
			set { _properties = value; }
		}

		public bool CommentsSelected
		{
			get { return _comments; }
			set { _comments = value; }
		}

		public IssueViewModel SelectedIssue
		{
			get { return _selectedIssue; }
			set
			{
				if (_selectedIssue == value)
					return;

				_selectedIssue = value;

				// Only raised on an actual change, so re-selecting the same issue does not refresh
				// the preview.
				OnPropertyChanged(PropertySupport.ExtractPropertyName(() => SelectedIssue));
			}
		}
		#endregion
	}
}
