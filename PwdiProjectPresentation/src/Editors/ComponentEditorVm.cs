/*
 * Lets a Component's name and type be edited, writing each change straight to the wrapped
 * Component and raising change notifications; selectable types come from the Project. Component
 * and Project must both be set before any property is read.
 */
using PwdiProject;

// ReSharper disable ExplicitCallerInfoArgument

namespace PwdiProjectPresentation.Editors
{
    using System.Collections.Generic;

    public class ComponentEditorVm : PropertyObservable
    {
        public Component Component { get; set; }

        public Project Project { get; set; }

        public string Name
        {
            get { return Component.Name; }
            set
            {
                Component.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public ComponentType Type
        {
            get { return Component.Type; }
            set
            {
                Component.Type = value;
                // Choosing a type fills a blank name with that type's name, which also raises the
                // Name notification.
                if (string.IsNullOrEmpty(Name) && value != null)
                    Name = value.Name;
                OnPropertyChanged(nameof(Type));
            }
        }

        public IEnumerable<ComponentType> Types { get { return Project.ComponentTypes; } }
    }
}
