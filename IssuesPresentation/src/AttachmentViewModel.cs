using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using IssuesPresentation.Utils;
using IssuesProvider.IrsModel;

namespace IssuesPresentation
{
    /// <summary>
    /// One attachment of an issue, with its image and the command that removes it
    /// </summary>
    public class AttachmentViewModel : PropertyObservable
    {
        private readonly IssueViewModel _owner;
        private readonly Attachment _attachment;
        private BitmapImage _image;
        private bool _imageLoading = true;
        private bool _loadStarted;

        public AttachmentViewModel(IssueViewModel owner, Attachment attachment)
        {
            _owner = owner;
            _attachment = attachment;
            DeleteCmd = new ObservableCommand(DeleteCmdCanExecute, DeleteCmdExecute, this, CommandIds.Delete);
        }

        public string FileName => _attachment.FileName;

        public ObservableCommand DeleteCmd { get; }

        /// <summary>
        /// True until the image has been read from the service
        /// </summary>
        public bool ImageLoading
        {
            get { return _imageLoading; }
            private set
            {
                _imageLoading = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ImageLoading));
            }
        }

        /// <summary>
        /// The attachment's image; the first read starts loading it on a pool thread and gives null until it is loaded
        /// </summary>
        public BitmapImage Image
        {
            get
            {
                if (!_loadStarted)
                {
                    _loadStarted = true;
                    Task.Factory.StartNew(LoadImage);
                }
                return _image;
            }
        }

        private void LoadImage()
        {
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(_attachment.Content);
                image.EndInit();
                image.Freeze();
                _image = image;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Image));
            }
            catch
            {
                // Not an image, or not readable: the attachment is listed by its name only.
            }
            ImageLoading = false;
        }

        public void DeleteCmdExecute(object parameter)
        {
            if (MsgProvider.MsgBox(LocalizedStrings.AttachmentViewModel_DeleteCmdExecute_Do_you_really_want_to_remove_the_attachment_,
                    LocalizedStrings.AttachmentViewModel_DeleteCmdExecute_Remove_Attachment,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                _owner.DeleteAttachment(_attachment);
        }

        public bool DeleteCmdCanExecute(object parameter)
        {
            return true;
        }
    }
}
