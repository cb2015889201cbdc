namespace PwdiProjectPresentation
{
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Windows.Input;

    /// <summary>
    /// Base of the view models: raises <c>PropertyChanged</c>
    /// </summary>
    public abstract class PropertyObservable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so a node may raise it on its parent as well as on itself.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(PropertySupport.ExtractPropertyName(property));
        }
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
    /// A command made of a can-execute predicate and an action
    /// </summary>
    public class RelayCommand : ICommand
    {
        public RelayCommand(Predicate<object> canExecute, Action<object> execute)
        {
            __canExecute = canExecute;
            __execute = execute;
        }

        public void Execute(object parameter)
        {
            __execute(parameter);
        }

        public bool CanExecute(object parameter)
        {
            return __canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Sends a notification that can execute may have changed
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (null != CanExecuteChanged)
                CanExecuteChanged(this, new EventArgs());
        }

        private readonly Predicate<object> __canExecute;
        private readonly Action<object> __execute;
    }
}
