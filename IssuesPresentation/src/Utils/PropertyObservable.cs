namespace IssuesPresentation.Utils
{
    using System.ComponentModel;

    /// <summary>
    /// Base of the view models: raises <c>PropertyChanged</c> on behalf of its derived classes
    /// </summary>
    public class PropertyObservable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <c>PropertyChanged</c> on the calling thread
        /// </summary>
        /// <param name="propertyName">The name of the changed property</param>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
