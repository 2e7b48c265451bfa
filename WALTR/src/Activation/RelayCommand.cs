using System;
using System.Windows.Input;

namespace Activation
{
    /// <summary>
    /// A command that runs the given action. WPF asks CanExecute again whenever it requeries
    /// its commands.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }

    /// <summary>
    /// A command whose parameter is of type T; a parameter of another type counts as default(T).
    /// </summary>
    public class RelayCommand<T> : RelayCommand
    {
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
            : base(x => execute(Parameter(x)), x => canExecute == null || canExecute(Parameter(x)))
        {
        }

        private static T Parameter(object parameter)
        {
            return parameter is T typed ? typed : default(T);
        }
    }
}
