/*
 * Provides an ICommand that forwards to the delegates it was given. CanExecuteChanged subscribes
 * to CommandManager.RequerySuggested, so WPF re-queries the command on its own.
 */
using System;
using System.Windows.Input;

namespace IxveTor.UI
{
    /// <summary>
    /// A command that calls the given delegates.
    /// </summary>
    public class RelayCommand : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // Without a canExecute delegate, the command can always run.
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
