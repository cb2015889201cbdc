namespace IssuesPresentation.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Input;

    /// <summary>
    /// An observer class for <c>ObservableCommand</c>s
    /// </summary>
    public interface ICommandObserver
    {
        /// <summary>
        /// Determine wheter a command can be executed
        /// </summary>
        /// <param name="command">The command to verify</param>
        /// <param name="parameter">The command's parameter</param>
        /// <returns>True if command can be exected, false otherwise</returns>
        bool? CanExecute(ObservableCommand command, object parameter);

        /// <summary>
        /// Gives an opportunity to initialise the command's parameter
        /// </summary>
        /// <param name="command">The command</param>
        /// <param name="parameter">The parametr to initialise</param>
        /// <returns>True if <c>parameter</c> was set, false otherwise</returns>
        bool InitialiseParameter(ObservableCommand command, object parameter);

        /// <summary>
        /// Indicate that the command has reached a point where executing it is possible
        /// and if it returns true the command may be actually executed.
        /// </summary>
        /// <param name="command">The command about to be executed</param>
        /// <param name="parameter">The command's parameter</param>
        /// <returns>True if the command should go ahead and execute, false if the command should be canncelled</returns>
        bool WillStart(ObservableCommand command, object parameter);

        /// <summary>
        /// Indicator that the command has completed execution
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameter"></param>
        void Ended(ObservableCommand command, object parameter);
    }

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
        public ObservableCommand(Predicate<object> canExecute, Action<object> execute, object parameter = null, CommandIds cmdid = CommandIds.Undefined)
        {
            __canExecute = canExecute;
            __execute = execute;
            __cmdId = cmdid;
            Paramater = parameter;
        }

        /// <summary>
        /// Execute the predefined inner logic as registered with the command
        /// </summary>
        /// <param name="parameter">The parameter of the command</param>
        public virtual void Execute(object parameter)
        {
            // Observer is static, so a single observer sees and can veto every ObservableCommand.
            // A false answer from WillStart cancels the run without calling the action or Ended.
            if (Observer != null && !Observer.WillStart(this, parameter))
                return;

            __execute(parameter);
            // Ended is reported only after the action returns. An exception from the action
            // propagates and skips it.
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
            // A null argument is replaced by the stored Paramater before both the observer and the
            // predicate see it.
            if(null == parameter)
                parameter = Paramater;

            if (Observer != null)
            {
                var result = Observer.CanExecute(this, parameter);
                // A non-null observer answer overrides the predicate entirely. Null defers to the
                // command's own predicate.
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
            // Handlers run synchronously with this command as sender. Nothing is raised when no
            // handler is attached.
            if (null != CanExecuteChanged)
                CanExecuteChanged(this, new EventArgs());
        }

        /// <summary>
        /// Get the command's unique id
        /// </summary>
        public CommandIds CmdId
        {
            get { return __cmdId; }
        }

        private readonly Predicate<object> __canExecute;
        private readonly Action<object> __execute;
        private CommandIds __cmdId;
    }

    /// <summary>
    /// Useful utilities for setting GUI properties given property expressions
    /// </summary>
    public static class PropertySupport
    {
        /// <summary>
        /// Returns the member name of a lambda body. For example, () =&gt; ItemCommand gives
        /// "ItemCommand", so renames stay checked by the compiler.
        /// </summary>
        public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException("propertyExpression");
            }
            var memberExpression = propertyExpression.Body as MemberExpression;
            // A body that is not a plain member access, such as a method call or a constant, is
            // rejected.
            if (memberExpression == null)
            {
                throw new ArgumentException("", "propertyExpression");
            }
            return memberExpression.Member.Name;
        }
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
                // Reference comparison: assigning the same command again raises nothing.
                if (value == __command)
                    return;

                __command = value;
                // Both the command and the parameter are announced on either change, so anything
                // bound to one is refreshed when the other changes.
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
                // Operator == on object compares references. A value-type parameter is boxed anew,
                // so an equal value still counts as a change.
                if (value == __parameter)
                    return;

                __parameter = value;
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => Parameter));
                OnPropertyChanged(PropertySupport.ExtractPropertyName(() => ItemCommand));
            }
        }

        /// <summary>
        /// Gets an indication whether this <c>ContextMenuItem</c>
        /// represents a seperator
        /// </summary>
        public bool IsSeparator { get; private set; }

        /// <summary>
        /// Gets an indication whether this represent a command item as 
        /// opposed to a separator
        /// </summary>
        public bool IsCommandItem
        {
            get
            {
                return !this.IsSeparator;
            }
        }

        /// <summary>
        /// A singleton instance of <c>ContextMenuItems</c> which 
        /// represents a separator in the menu
        /// </summary>
        public static ContextMenuItem Separator = new ContextMenuItem { IsSeparator = true };

        private ObservableCommand __command;
        private Object __parameter;
    }

    /// <summary>
    /// Defines helper method for constructing the visual tree of <c>DependecyObjects</c>
    /// </summary>
    public static class VisualTreeUtils
    {
        /// <summary>
        /// Recursively visits the visual tree starting with the <c>parent</c> <c>DependencyObject</c>
        /// and returns a list of visual children of type <c>T</c>
        /// </summary>
        /// <typeparam name="T">The type of visual children lookingfor</typeparam>
        /// <param name="parent">The parent node</param>
        /// <returns></returns>
        public static List<T> GetVisualChildCollection<T>(this DependencyObject parent) where T : Visual
        {
            List<T> visualCollection = new List<T>();
            
            GetVisualChildCollection<T>(parent, visualCollection);

            return visualCollection;
        }

        /// <summary>
        /// Searches depth-first in child order. A child of type T is added and its own subtree is
        /// not searched, so matches nested inside a match are left out.
        /// </summary>
        public static void GetVisualChildCollection<T>(this DependencyObject parent, List<T> visualCollection) where T : Visual
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                {
                    visualCollection.Add(child as T);
                }
                else if (child != null)
                {
                    GetVisualChildCollection<T>(child, visualCollection);
                }
            }
        }

        /// <summary>
        /// Returns the first descendant of type T in depth-first order, never depObj itself.
        /// Returns null when depObj is null or nothing matches.
        /// </summary>
        public static T GetChildOfType<T>(this DependencyObject depObj)
            where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                // A match ends the search immediately. Otherwise the child's subtree is searched
                // before the next sibling.
                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }
    }

    /// <summary>
    /// Can be used to create a windows wait cursor effect
    /// </summary>
    public class WaitCursor : IDisposable
    {
        public WaitCursor()
        {
            // Saving the current override lets nested WaitCursors restore correctly when disposed
            // in reverse order, as with nested using blocks.
            _previousCursor = Mouse.OverrideCursor;

            Mouse.OverrideCursor = Cursors.Wait;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Restores the override seen at construction, which may be null, handing cursor
            // control back to the elements.
            Mouse.OverrideCursor = _previousCursor;
        }

        #endregion

        private readonly Cursor _previousCursor;
    }
}
