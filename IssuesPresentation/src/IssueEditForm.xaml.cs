using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using IssuesPresentation.FormRender;
using IssuesPresentation.Utils;

namespace IssuesPresentation
{
    /// <summary>
    /// The modal editor of one issue: its properties, comments and attachments
    /// </summary>
    public partial class IssueEditForm : Window
    {
        public IssueEditForm()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            var issue = (DataContext as IssueFormVm)?.IssueViewModel;
            if (null == issue || !issue.AttachmentsAdding)
                return;

            // The window stays until the attachments are sent, then closes itself.
            e.Cancel = true;
            MsgProvider.MsgBox(LocalizedStrings.IssueForm_WindowClosing_AttachingProcessIsStillInProgress, LocalizedStrings.Warning,
                MessageBoxButton.OK, MessageBoxImage.Warning);
            Task.Factory.StartNew(() =>
            {
                while (issue.AttachmentsAdding)
                    Thread.Sleep(100);
                Dispatcher.BeginInvoke((System.Action)Close);
            });
        }
    }
}
