/*
 * Wraps an action as a WPF ICommand whose enabled state is a plain settable property that starts
 * as true.
 */
using System;
using System.Windows.Input;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Ui
{
    /// <summary>
    /// A command whose enabled state is set from outside through CanExecute.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;
        private bool _canExecute = true;

        public DelegateCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute
        {
            get => _canExecute;
            set
            {
                // Unchanged values return early, so CanExecuteChanged fires only on a real change
                // and bound controls are not requeried for nothing.
                if (_canExecute == value)
                    return;

                _canExecute = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        bool ICommand.CanExecute(object? parameter) => CanExecute;

        public void Execute(object? parameter)
        {
            // Execute checks the flag again, so a call made while disabled, for example from code,
            // does nothing.
            if (CanExecute)
                _execute(parameter);
        }
    }
}
