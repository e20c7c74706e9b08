/*
 * ICommand that passes Execute to a delegate, casting the parameter to T, and answers CanExecute
 * from an optional predicate that takes no arguments; with no predicate the command can always
 * execute.
 */
namespace Telmeria.Sysatia.Sync.WPF.ViewModel
{
    using System;
    using System.Windows.Input;

    class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Func<bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("excecute");
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers go to CommandManager.RequerySuggested, so WPF re-queries CanExecute on its
            // own signals and this class never raises the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            // A parameter that is not a T throws InvalidCastException; null casts only when T is a
            // reference or nullable type.
            _execute((T)parameter);
        }

    }
}
