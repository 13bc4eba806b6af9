/*
 * Adapts delegates to the WPF ICommand contract. Execute passes the parameter to the stored
 * action, and CanExecute asks the optional predicate, or returns true when there is none.
 */
using System;
using System.Windows.Input;

namespace Lormetra.UpdateManager.Infrastructure
{
    public sealed class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        /// <summary>
        /// Wraps parameterless delegates so both constructors fill the same object-typed fields. A
        /// null canExecute stays null instead of being wrapped.
        /// </summary>
        public RelayCommand(Action execute, Func<bool> canExecute = null)
            : this(_ => execute(), canExecute is null ? null : _ => canExecute())
        {
        }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        public void Execute(object parameter) => _execute(parameter);

        public void RaiseCanExecuteChanged()
            => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
