using System;
using System.Windows.Input;

namespace Alvario.Infrastructure.Base
{
    /// <summary>
    /// Command that runs a delegate; CanExecute asks the optional predicate (true without one).
    /// WPF re-queries CanExecute through CommandManager.
    /// </summary>
    public class CommandModel : ICommand
    {
        private readonly Action<object> execute;

        private readonly Func<object, bool> canExecute;

        public CommandModel(Action<object> execute, Func<object, bool> canExecute = null)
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
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
