namespace PwdiProjectPresentation
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;

    /// <summary>
    /// A commond extended with possibilty for registration of observers
    /// </summary>
    public class ObservableCommand : ICommand
    {
        /// <summary>
        /// An <c>ICommandObserver</c> associated with this commadn
        /// </summary>
        public static ICommandObserver Observer;

        /// <summary>
        /// Fallback parameter: CanExecute substitutes it when called with null. Execute receives
        /// only the argument it is given.
        /// </summary>
        public object Paramater;
        public ObservableCommand(Predicate<object> canExecute, Action<object> execute, object parameter = null, CommandId commandId = CommandId.Unknown)
        {
            __canExecute = canExecute;
            __execute = execute;
            __commandId = commandId;
            Paramater = parameter;
        }

        /// <summary>
        /// Execute the predefined inner logic as registered with the command
        /// </summary>
        /// <param name="parameter">The parameter of the command</param>
        public virtual void Execute(object parameter)
        {
            // A false answer from WillStart cancels the run without calling the action or Ended.
            if (Observer != null && !Observer.WillStart(this, parameter))
                return;

            __execute(parameter);
            if (Observer != null)
                Observer.Ended(this, parameter);
        }

        /// <summary>
        /// Indicate that it is possible to execute the command
        /// </summary>
        /// <param name="parameter">The <c>ObservableCommand</c>'s parameter</param>
        /// <returns></returns>
        public virtual Boolean CanExecute(object parameter)
        {
            if(null == parameter)
                parameter = Paramater;

            if (Observer != null)
            {
                var result = Observer.CanExecute(this, parameter);
                // A non-null observer answer overrides the predicate entirely.
                if (result.HasValue)
                    return result.Value;
            }
            return __canExecute(parameter);
        }

        /// <summary>
        /// A command changed event raised by the command
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Sends a notification that can execute may have changed
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (null != CanExecuteChanged)
                CanExecuteChanged(this, new EventArgs());
        }

        /// <summary>
        /// Get the command's id
        /// </summary>
        public CommandId CommandId
        {
            get { return __commandId; }
        }

        private readonly Predicate<object> __canExecute;
        private readonly Action<object> __execute;
        private CommandId __commandId;
    }

    /// <summary>
    /// Encapsulates a command for the context menu
    /// </summary>
    public class ContextMenuItem : PropertyObservable
    {
        /// <summary>
        /// Get or sets the command being invoked by this menu item
        /// </summary>
        public ObservableCommand ItemCommand
        {
            get
            {
                return __command;
            }
            set
            {
                if (value == __command)
                    return;

                __command = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ItemCommand));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Parameter));
            }
        }

        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the parameter associated with the command
        /// </summary>
        public object Parameter
        {
            get
            {
                return __parameter;
            }
            set
            {
                if (value == __parameter)
                    return;

                __parameter = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Parameter));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ItemCommand));
            }
        }

        /// <summary>
        /// Items of the sub-menu, null when there is none
        /// </summary>
        public List<ContextMenuItem> SubItems { get; set; }

        /// <summary>
        /// False hides the item from the menu
        /// </summary>
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Gets an indication whether this <c>ContextMenuItem</c>
        /// represents a seperator
        /// </summary>
        public bool IsSeparator { get; private set; }

        /// <summary>
        /// A singleton instance of <c>ContextMenuItems</c> which 
        /// represents a separator in the menu
        /// </summary>
        public static ContextMenuItem Separator = new ContextMenuItem { IsSeparator = true };

        private ObservableCommand __command;
        private Object __parameter;
    }
}
