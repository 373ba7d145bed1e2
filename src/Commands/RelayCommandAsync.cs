/*
 * The same ICommand adapter as RelayCommand, but for delegates that return a Task. It has the same
 * parameter-ignoring overload and the same always-true default for canExecute.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CPU_Benchmark.Commands
{
    public class RelayCommandAsync : ICommand
    {
        private readonly Func<object?, Task> _executeAsync;
        private readonly Func<object?, bool> _canExecute;
        public RelayCommandAsync(Func<Task> executeAsync, Func<bool>? canExecute = null)
          : this(_ => executeAsync(), canExecute == null ? null : _ => canExecute())
        {
        }
        public RelayCommandAsync(Func<object?, Task> executeAsync, Func<object?, bool>? canExecute = null)
        {
            _executeAsync = executeAsync ?? throw new ArgumentNullException(nameof(executeAsync));
            _canExecute = canExecute ?? (_ => true);
        }
        public bool CanExecute(object? parameter) => _canExecute(parameter);
        /// <summary>
        /// Being async void, Execute returns to WPF at the first await, so the UI keeps running
        /// while the task runs. Every command is re-queried once the task completes. Nothing awaits
        /// Execute, so an exception from the task is rethrown on the dispatcher.
        /// </summary>
        public async void Execute(object? parameter)
        {
            await _executeAsync(parameter);
            RaiseCanExecuteChanged();
        }
        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
