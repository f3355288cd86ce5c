using System;
using System.Windows.Input;

namespace eSign.Components
{
    /// <summary>
    /// ICommand over a delegate whose enabled state is set by the owner through CanExecute rather
    /// than computed on demand.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action<object> _execute;
        private bool _canExecute;

        public Command(Action execute, bool canExecute)
            : this(_ => execute(), canExecute)
        {
        }

        public Command(Action<object> execute, bool canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Setting a different value raises CanExecuteChanged, so bound controls enable or disable
        /// themselves.
        /// </summary>
        public bool CanExecute
        {
            get { return _canExecute; }
            set
            {
                if (value != _canExecute)
                {
                    _canExecute = value;
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        bool ICommand.CanExecute(object parameter)
        {
            return _canExecute;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
