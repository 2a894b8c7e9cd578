using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Alvario.Common.Helper
{
    /// <summary>
    /// Command that runs an asynchronous delegate; its owner raises CanExecuteChanged when the
    /// predicate's answer changes.
    /// </summary>
    public class AsyncDelegateCommand : ICommand
    {
        private readonly Func<object, Task> execute;

        private readonly Func<object, bool> canExecute;

        public AsyncDelegateCommand(Func<object, Task> execute, Func<object, bool> canExecute = null)
        {
            // A null execute is accepted here; it fails only when Execute runs.
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // With no predicate, the command can always run.
            return canExecute == null || canExecute(parameter);
        }

        /// <summary>
        /// With async void, an exception from execute does not reach the caller. It is rethrown on
        /// the captured synchronization context, which under WPF is the dispatcher.
        /// </summary>
        public async void Execute(object parameter)
        {
            await execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
