using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using PwdiProject;
using PwdiProjectPresentation;

namespace Host
{
    /// <summary>
    /// The host's side of the browser's commands: Open, Open as Read-Only and Create Local Copy open
    /// the item's local file. No custom editors, no custom menu items, no printers.
    /// </summary>
    public class HostCommandObserver : ICommandObserver
    {
        public bool? CanExecute(ObservableCommand command, object parameter) => null;

        public bool WillStart(ObservableCommand command, object parameter) => true;

        public void Ended(ObservableCommand command, object parameter)
        {
            if (command.CommandId != CommandId.Open && command.CommandId != CommandId.OpenReadOnly && command.CommandId != CommandId.CreateLocalCopy)
                return;
            // Item nodes pass their ProjectItem, attachment nodes their Attachment.
            var item = parameter as ProjectItem ?? (parameter as Attachment)?.ProjectItem;
            if (item == null)
                return;
            var path = item.GetLocalPath(true);
            if (string.IsNullOrEmpty(path))
                MessageBox.Show("Cannot get a local copy of " + item.Name, "Open");
            else
                Process.Start(path);
        }

        public Window GetCustomEditor(object editable) => null;

        public void AddCustomItemsToMenu(NamedObject obj, List<ContextMenuItem> items)
        {
        }

        public List<string> SupportedPrinters => new List<string>();
    }
}
