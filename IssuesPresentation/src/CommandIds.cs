namespace IssuesPresentation
{
    /// <summary>
    /// Identifies the commands offered by the presentation
    /// </summary>
    public enum CommandIds
    {
        /// <summary>
        /// Assigned when a command is built without an id, since the ObservableCommand constructor
        /// defaults to it.
        /// </summary>
        Undefined = 0,
        Reload = 1,
        ReloadAttachments = 2,
        CreateIssue = 3,
        Edit = 4,
        Delete = 5,
        AddComment = 6,
        AddAttachment = 7,
        CaptureAttachment = 8,
        LocateInApplication = 9,
        CloseIssue = 10,
        ReopenIssue = 11,
        Save = 12,
    }
}
