/*
 * Wraps one issue from the issues provider for WPF binding: it exposes the issue's fields as
 * properties that raise change notifications, builds the issue's context menu, and opens the modal
 * issue edit form on a chosen tab. The form definition is read on a background task at
 * construction and awaited through Result whenever a form view model is built. Attachments and
 * comments are fetched lazily on first read of their properties and cached; they are fetched again
 * after the cache is cleared and the property is raised. SaveChanges pushes the issue to the
 * server, creating it when IsNew, then re-raises every displayed property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using IssuesPresentation.FormRender;
using IssuesPresentation.Utils;
using IssuesProvider;
using IssuesProvider.IrsClient;
using IssuesProvider.IrsModel;
using System.Diagnostics.CodeAnalysis;

namespace IssuesPresentation
{
    public class IssueViewModel : PropertyObservable
    {
        private Issue _issue;
        /// <summary>
        /// Protected so an override of UpdateContextMenu can rebuild or extend the list.
        /// </summary>
        protected List<ContextMenuItem> _contextMenuItems;
        /// <summary>
        /// Result blocks the caller until the definition has been read, and rethrows any failure of
        /// the task wrapped in an AggregateException.
        /// </summary>
        private readonly Task<FormDefinition> _formDefinition;

        private readonly IssuesListViewModel _issuesListVm;
        private IssueFormVm _issueFormVm;
        private bool _isNew;
        /// <summary>
        /// Set to true by the Subject, Closed and Deleted setters and cleared only by a successful
        /// SaveChanges.
        /// </summary>
        private bool _isModified;
        /// <summary>
        /// Set from outside this class; together with IsNew it decides CanSave.
        /// </summary>
        private bool _haveEditingChanges;
        /// <summary>
        /// Null means the list has not been fetched yet, or was cleared so the next read of
        /// Attachments fetches it again.
        /// </summary>
        private List<AttachmentViewModel> _attachments;
        private bool _attachmentsLoading;
        private bool _commentsLoading;
        /// <summary>
        /// Holds only the newest comment, taken from _allComments; both are null until
        /// ReloadComments first succeeds.
        /// </summary>
        private IEnumerable<Comment> _comments;
        private IEnumerable<Comment> _allComments;

        public IssueViewModel(Issue issue, IssuesListViewModel ilvm)
        {
            _issue = issue;
            _issuesListVm = ilvm;
            // Reads FormDefinition off the calling thread, so construction does not wait for it.
            _formDefinition = Task.Factory.StartNew(() => _issue.FormDefinition);
            // The constructor calls this virtual method, so an override runs before a derived
            // class's constructor body.
            UpdateContextMenu();
        }

        public IssuesListViewModel IssuesListViewModel => _issuesListVm;

        public List<ContextMenuItem> ContextMenuItems => _contextMenuItems;

        protected virtual void UpdateContextMenu()
        {
            _contextMenuItems = new List<ContextMenuItem>
            {
                new ContextMenuItem()
                {
                    Name = LocalizedStrings.IssueViewModel_UpdateContextMenu_Open___,
                    Parameter = this, 
                    ItemCommand = new ObservableCommand(EditCmdCanExecute, EditCmdExecute, this, CommandIds.Edit)
                },
                ContextMenuItem.Separator,
                new ContextMenuItem()
                {
                    Name = LocalizedStrings.IssueViewModel_UpdateContextMenu_Show_Attachments___,
                    Parameter = this,
                    ItemCommand =
                        new ObservableCommand(AttachmentsCmdCanExecute, AttachmentsCmdExecute, this,
                            CommandIds.AddAttachment)
                },
                new ContextMenuItem()
                {
                    Name = LocalizedStrings.IssueViewModel_UpdateContextMenu_Show_Comments___,
                    Parameter = this,
                    ItemCommand =
                        new ObservableCommand(CommentsCmdCanExecute, CommentsCmdExecute, this, CommandIds.AddComment)
                },
                ContextMenuItem.Separator,
                new ContextMenuItem()
                {
                    Name = LocalizedStrings.IssueViewModel_UpdateContextMenu_Fit_to_view,
                    Parameter = this,
                    ItemCommand =
                        new ObservableCommand(LocateCmdCanExecute, LocateCmdExecute, this, CommandIds.LocateInApplication)
                }
            };

            // The capture item is added only when an image provider exists when the menu is built;
            // its CanExecute still checks CanProvideImage each time.
            if (_issuesListVm.ImageProvider != null)
            {
                _contextMenuItems.Add(new ContextMenuItem()
                {
                    Name = LocalizedStrings.IssueViewModel_UpdateContextMenu_Capture_the_screen___,
                    Parameter = this,
                    ItemCommand =
                        new ObservableCommand(AddViewImageCmdCanExecute, AddViewImageCmdExecute, this, CommandIds.CaptureAttachment)
                });
            }

            // Raised so a menu already bound to the old list picks up the new one.
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ContextMenuItems));
        }

        public void EditIssue()
        {
            
            try
            {
                // Result can block here until the form definition is loaded; a failure there or in
                // the form ends in the catch below.
                var editVmBase = new IssueFormVm(_formDefinition.Result)
                {
                    IssueViewModel = this,
                    PropertiesSelected = true,
                    ImageProvider = _issuesListVm.ImageProvider,
                };

                var editForm = new IssueEditForm {DataContext = editVmBase};
                // Closed is read before and after the modal dialog; the list is reloaded only when
                // the dialog changed it, for example when the issue was closed from the form.
                var closed = Closed;
                editForm.ShowDialog();
                if (closed != Closed) IssuesListViewModel.ReloadCmdExecute(null);
            }
            catch
            {
                MsgProvider.MsgBox(
                    LocalizedStrings.FailedToEditIssue, 
                    LocalizedStrings.EditIssue, 
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public void EditCmdExecute(object parameter)
        {
            EditIssue();
        }

        public bool EditCmdCanExecute(object parameter)
        {
            return true;
        }

        public void LocateCmdExecute(object parameter)
        {
            
        }

        public bool LocateCmdCanExecute(object parameter)
        {
            return true;
        }

        public void AddViewImageCmdExecute(object parameter)
        {
            try
            {
                // Same form as EditIssue, opened on the attachments tab.
                var model = new IssueFormVm(_formDefinition.Result)
                {
                    IssueViewModel = this,
                    AttachmentsSelected = true,
                    ImageProvider = _issuesListVm.ImageProvider,
                };

                var window = new IssueEditForm { DataContext = model };
                // The capture starts only once the window has loaded, so the form is on screen
                // before the image is taken.
                window.Loaded += (s, e) => model.CaptureAttachmentCmdExecute(null);
                window.ShowDialog();
            }
            catch
            {
                MsgProvider.MsgBox(
                    LocalizedStrings.FailedToEditIssue,
                    LocalizedStrings.EditIssue,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public bool AddViewImageCmdCanExecute(object parameter)
        {
            // Both the provider's presence and its current ability are checked, so the item is
            // disabled when capturing is not possible.
            return _issuesListVm.ImageProvider != null && _issuesListVm.ImageProvider.CanProvideImage;
        }

        public void DeleteCmdExecute(object parameter)
        {
            // Deletion goes through the project; the whole list is then reloaded rather than this
            // entry being removed locally.
            _issuesListVm.Project.DeleteIssue(_issue);
            _issuesListVm.ReloadCmdExecute(_issuesListVm);
        }

        public bool DeleteCmdCanExecute(object parameter)
        {
            return true;
        }

        public void CommentsCmdExecute(object parameter)
        {
            try
            {
                // Opened on the comments tab; unlike EditIssue, the list is not reloaded when the
                // dialog closes.
                var model = new IssueFormVm(_formDefinition.Result)
                {
                    IssueViewModel = this, 
                    CommentsSelected = true,
                    ImageProvider = _issuesListVm.ImageProvider,
                };
                var window = new IssueEditForm { DataContext = model };
                window.ShowDialog();
            }
            catch
            {
                MsgProvider.MsgBox(
                    LocalizedStrings.FailedToEditIssue,
                    LocalizedStrings.EditIssue, 
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public bool CommentsCmdCanExecute(object parameter)
        {
            return true;
        }

        public void AttachmentsCmdExecute(object parameter)
        {
            try
            {
                var model = new IssueFormVm(_formDefinition.Result)
                {
                    IssueViewModel = this,
                    AttachmentsSelected = true,
                    ImageProvider = _issuesListVm.ImageProvider,
                };
                var window = new IssueEditForm { DataContext = model };
                window.ShowDialog();
            }
            catch
            {
                MsgProvider.MsgBox(
                    LocalizedStrings.FailedToEditIssue,
                    LocalizedStrings.EditIssue, 
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public bool AttachmentsCmdCanExecute(object parameter)
        {
            // Attachments can be shown only while the issue is open.
            return !Closed;
        }

        public IssueFormVm IssueFormVm
        {
            get
            {
                // Built once on first read and reused; unlike the command methods, a failure in
                // Result is not caught here.
                if (null == _issueFormVm)
                    _issueFormVm = new IssueFormVm(_formDefinition.Result)
                    {
                        IssueViewModel = this,
                        ImageProvider = _issuesListVm.ImageProvider,
                    };
                return _issueFormVm;
            }
        }

        public bool IsNew
        {
            get { return _isNew; }
            set
            {
                // The early return keeps unchanged sets from raising notifications.
                if (_isNew == value) return;
                _isNew = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsNew));
                // CanSave is derived from IsNew, so its binding is raised too.
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanSave));
            }
        }

        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                if (_isModified == value) return;
                _isModified = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => IsModified));
            }
        }

        public bool HaveEditingChanges
        {
            get { return _haveEditingChanges; }
            set
            {
                if (_haveEditingChanges == value) return;
                _haveEditingChanges = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => HaveEditingChanges));
                // CanSave also depends on this value, so its notification follows.
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CanSave));
            }
        }

        /// <summary>
        /// For example, a new issue with no edits gives false || true, so it can be saved; after
        /// SaveChanges clears IsNew, it needs HaveEditingChanges again.
        /// </summary>
        public bool CanSave => HaveEditingChanges || IsNew;

        /// <summary>
        /// Yields null when the stored value is not a string.
        /// </summary>
        public string ID => _issue.Instance.properties["IdNumber"] as string;

        public string Subject
        {
            get { return _issue.Subject; }
            set
            {
                _issue.Subject = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Subject));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => SubjectUI));
                IsModified = true;
            }
        }

        /// <summary>
        /// Falls back to a localized placeholder for a null or empty subject; the Subject setter
        /// raises this as well.
        /// </summary>
        public string SubjectUI => string.IsNullOrEmpty(_issue.Subject) ? LocalizedStrings.SubjectEmpty : _issue.Subject;

        public bool Closed
        {
            // Compares the text form, so a stored bool true or the string "True" both read as
            // closed.
            get { return _issue.Instance.properties["Closed"].ToString() == "True"; }
            set
            {
                // Written back as the strings "True" or "False", matching what the getter compares
                // against.
                _issue.Instance.properties["Closed"] = value ? "True" : "False";
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Closed));
                IsModified = true;
            }
        }

        public bool Deleted
        {
            get { return _issue.Instance.properties["Deleted"].ToString() == "True"; }
            set
            {
                _issue.Instance.properties["Deleted"] = value ? "True" : "False";
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Deleted));
                IsModified = true;
            }
        }

        public string Model
        {
            get
            {
                object val;
                // When the key is missing TryGetValue leaves val null, and as string also gives
                // null for values of another type.
                _issue.Instance.properties.TryGetValue("ModelName", out val);
                return val as string;
            }
        }

        public string AssignedTo
        {
            get
            {
                object val;
                _issue.Instance.properties.TryGetValue("AssignedTo", out val);
                return val as string;
            }
        }

        public string CreatedBy
        {
            get
            {
                object val;
                _issue.Instance.properties.TryGetValue("CreatedByDisplayName", out val);
                return val as string;
            }
        }

        /// <summary>
        /// Parsed from the stored value's text with DateTime.Parse, which uses the current
        /// culture's date format.
        /// </summary>
        public DateTime DateCreated => DateTime.Parse(_issue.Instance.properties["DateCreated"].ToString());

        public DateTime DateModified => DateTime.Parse(_issue.Instance.properties["DateModified"].ToString());

        public string Priority
        {
            get
            {
                object val;
                _issue.Instance.properties.TryGetValue("Priority", out val);
                return val as string;
            }
        }

        public Issue Issue => _issue;

        public List<AttachmentViewModel> Attachments
        {
            get
            {
                // A new issue has no server copy yet, so there are no attachments to fetch.
                if (IsNew) return null;
                if (null == _attachments)
                {
                    // Raised before the list is built; each attachment later reports its image
                    // loading, which clears the flag through UpdateAttachmentsLoading.
                    AttachmentsLoading = true;
                    _attachments = _issue.Attachments
                        .Select(a => new AttachmentViewModel(this, a)).ToList();
                    // Each attachment's ImageLoading changes feed back into the overall loading
                    // flag.
                    _attachments.ForEach(a => a.PropertyChanged += AttachmentPropertyChanged);
                    // With no attachments no image will ever report back, so the flag is cleared
                    // at once.
                    if (_attachments.Count == 0) AttachmentsLoading = false;
                }
                return _attachments;
            }
        }

        private void AttachmentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ImageLoading matters; other attachment properties do not affect the overall
            // flag.
            if (e.PropertyName == "ImageLoading")
                UpdateAttachmentsLoading();
        }

        internal void UpdateAttachmentsLoading()
        {
            // Loading stays true while any attachment is still loading its image. For example,
            // with three attachments and one still loading, the flag is true. While the list is
            // not fetched (null), nothing is loading.
            AttachmentsLoading = _attachments?.Any(att => att.ImageLoading) == true;
        }

        public bool AttachmentsLoading
        {
            get { return _attachmentsLoading; }
            set
            {
                // No equality check, so every set raises the notification, even with the same
                // value.
                _attachmentsLoading = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => AttachmentsLoading));
            }
        }

        /// <summary>
        /// Set only by AddAttachment for the time its background task runs; no notification is
        /// raised for it.
        /// </summary>
        public bool AttachmentsAdding { get; private set; }

        public bool CommentsLoading
        {
            get { return _commentsLoading; }
            set
            {
                _commentsLoading = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CommentsLoading));
            }
        }

        private void ReloadComments()
        {
            // Runs on a background task, so the flags and notifications below are raised off the
            // calling thread.
            Task.Factory.StartNew(() =>
            {
                CommentsLoading = true;
                try
                {
                    // Newest first: comments modified at 10:00, 11:00 and 12:00 come out as 12:00,
                    // 11:00, 10:00; the sort is deferred and runs each time the sequence is
                    // enumerated.
                    _allComments = _issue.Comments.OrderBy(c => c.DateModified).Reverse();
                    // Keeps the newest comment only, 12:00 in that example.
                    _comments = _allComments.Take(1);
                }
                catch (Exception e)
                {
                    // The getters are not raised, so a failed first fetch is not retried at once;
                    // their next read fetches again.
                    CommentsLoading = false;
                    MsgProvider.LogMessage(LocalizedStrings.IssueViewModel_ReloadComments_Failed_to_load_the_comments,
                        LogSeverity.Error, true, e);
                    return;
                }
                CommentsLoading = false;
                // Both properties are raised only after the flag is cleared, so their getters
                // return the fresh sequences instead of null.
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Comments));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => AllComments));
            });
        }

        public IEnumerable<Comment> Comments
        {
            get
            {
                // While a load is in progress, null is returned so the binding shows nothing. The
                // getter is queried again when the Comments notification fires after the load
                // succeeds.
                if (CommentsLoading) return null;
                if (IsNew) return null;
                // The flag is set here, before the task starts, so repeated reads during the fetch
                // return null instead of starting more fetches.
                if (null == _comments)
                {
                    CommentsLoading = true;
                    ReloadComments();
                   
                }
                return _comments;
            }
        }

        public IEnumerable<Comment> AllComments
        {
            get
            {
                if (CommentsLoading) return null;
                if (IsNew) return null;
                // Starts a fetch without setting the flag first; the task sets it once it runs.
                if (null == _allComments)
                    ReloadComments();
                return _allComments;
            }
        }

        public void AddComment(string comment)
        {
            // The server call runs in the background, so the caller returns before the comment is
            // stored.
            Task.Factory.StartNew(() =>
            {
                CommentsLoading = true;
                try
                {
                    // After a successful add the comments are fetched again; that fetch clears the
                    // loading flag when it finishes.
                    _issue.AddComment(comment);
                    ReloadComments();
                }
                catch (Exception e)
                {
                    // On failure no reload follows, so the flag must be cleared here.
                    CommentsLoading = false;
                    MsgProvider.LogMessage(LocalizedStrings.IssueViewModel_AddComment_Failed_to_add_the_comment,
                        LogSeverity.Error, true, e);
                }
            });
        }

        [SuppressMessage("ReSharper", "RedundantStringFormatCall")]
        public void AddAttachment(string name, byte[] attach)
        {
            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Both flags are raised before the server call, so the view shows activity
                        // while the upload runs.
                        AttachmentsAdding = true;
                        AttachmentsLoading = true;
                        // The list is only cleared for reload when the server reports success.
                        // When AddAttachment returns false, the loading flag is recomputed.
                        if (_issue.AddAttachment(name, attach))
                            ScheduleReloadAttachments();
                        else
                            UpdateAttachmentsLoading();
                    }
                    catch (Exception e)
                    {
                        UpdateAttachmentsLoading();
                        MsgProvider.LogMessage(LocalizedStrings.IssueViewModel_AddAttachment_Failed_to_create_attachment,
                            LogSeverity.Error, true, e);
                    }
                    finally
                    {
                        // Cleared on every path, whether the add succeeded, returned false or
                        // threw.
                        AttachmentsAdding = false;
                    }
                });
        }

        public void ScheduleReloadAttachments()
        {
            // Clearing the cache and raising Attachments makes bindings read the getter again,
            // which rebuilds the list from the issue.
            _attachments = null;
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Attachments));
        }

        [SuppressMessage("ReSharper", "RedundantStringFormatCall")]
        public void DeleteAttachment(Attachment attach)
        {
            
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Raised before the server call and recomputed on the failure paths; on
                    // success the rebuilt list takes over the flag.
                    AttachmentsLoading = true;
                    if (_issue.RemoveAttachment(attach))
                    {
                        // Same cache reset as ScheduleReloadAttachments.
                        _attachments = null;
                        OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Attachments));
                    }
                    else
                        UpdateAttachmentsLoading();
                }
                catch (Exception e)
                {
                    UpdateAttachmentsLoading();
                    MsgProvider.LogMessage(LocalizedStrings.IssueViewModel_DeleteAttachment_Failed_to_delete_the_attachment, LogSeverity.Error, true, e);
                }
            });
        }

        /// <summary>
        /// Синхронозируем состояние данной модели с моделью сервера.
        /// </summary>
        public bool SaveChanges()
        {
            if (IsNew)
            {
                // The project returns the server-side issue, which replaces the local one; null
                // means creation failed and the view model stays new and unchanged.
                var newIssue = IssuesListViewModel.Project.CreateIssue(_issue);
                if (newIssue == null)
                    return false;

                _issue = newIssue;
            }
            else
            {
                // An existing issue is written back in place; on failure IsNew and IsModified keep
                // their values.
                if (!_issue.UpdateServerCopy())
                    return false;
            }
            // Cleared only after the server accepted the issue, so a failed save can be retried.
            IsNew = false;
            IsModified = false;

            // _issue may now be a different object, so every displayed property is raised for
            // bindings to read it again.
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Priority));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => DateModified));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => DateCreated));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => CreatedBy));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Model));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Deleted));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Closed));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Subject));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => SubjectUI));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ID));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => AssignedTo));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Attachments));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => AllComments));
            OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Comments));

            return true;
        }
    }
}
