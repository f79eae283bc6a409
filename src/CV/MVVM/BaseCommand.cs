/*
 * Wraps a delegate as an ICommand that hands the command parameter straight to it and never
 * disables itself.
 */
using System;
using System.Windows.Input;

namespace CV.MVVM
{
    /// <summary>
    /// A command that can always execute.
    /// </summary>
    public class BaseCommand : ICommand
    {
        private readonly Action<object> _execute;

        /// <summary>
        /// Handlers are dropped, since CanExecute never changes and there is nothing to raise.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public BaseCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }
}
