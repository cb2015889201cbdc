using System.Collections.Generic;
using System.Windows;
using PwdiProject;
using PwdiProjectPresentation.NodeViewModels;

namespace PwdiProjectPresentation
{
    /// <summary>
    /// ICommandObserver is an interface one may implement to get command dependent services (interactions)
    /// </summary>
    public interface ICommandObserver
    {
        /// <summary>
        /// Nullable, so an observer may answer true, false or null rather than only yes or no.
        /// </summary>
        System.Nullable<bool> CanExecute(ObservableCommand command, object parameter);
        bool WillStart(ObservableCommand command, object parameter);
        void Ended(ObservableCommand command, object parameter);
        Window GetCustomEditor(object editable);
        /// <summary>
        /// Receives the menu list to add to, rather than returning new items.
        /// </summary>
        void AddCustomItemsToMenu(NamedObject obj, List<ContextMenuItem> items);
        List<string> SupportedPrinters { get;}
    }

}
