/*
 * Adapts delegates to WPF's ICommand. The parameterless constructor wraps its delegates so they
 * ignore the command parameter, and a missing canExecute means the command is always executable.
 * CanExecuteChanged is forwarded to CommandManager.RequerySuggested, so WPF re-queries CanExecute
 * on its own triggers, and RaiseCanExecuteChanged forces a requery of every command.
 */
using System;
using System.Windows.Input;

namespace CPU_Benchmark.Commands
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object?> _execute;
        private readonly Func<object?, bool> _canExecute;
        public RelayCommand(Action execute, Func<bool>? canExecute = null)
          : this(_ => execute(), canExecute == null ? null : _ => canExecute())
        {
        }
        public RelayCommand(Action<object?> execute, Func<object?, bool>? canExecute = null!)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute ?? (_ => true);
        }
        public bool CanExecute(object? parameter) => _canExecute(parameter);
        public void Execute(object? parameter) => _execute(parameter);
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
