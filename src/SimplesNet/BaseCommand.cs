using System;
using System.Windows.Input;

namespace SimplesNet
{
    /// <summary>
    /// A command that runs a delegate, enabled while its condition holds.
    /// </summary>
    public class BaseCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<bool> _canExecute;

        public BaseCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public BaseCommand(Action execute)
            : this(parameter => execute(), null)
        {
        }

        public BaseCommand(Action<object> execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// WPF asks again whenever its command manager suggests it.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
