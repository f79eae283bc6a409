using System;
using System.ComponentModel;
using System.Windows.Input;

namespace CV.MVVM
{
    /// <summary>
    /// A command whose availability is asked of a predicate. Given the view model it belongs to,
    /// it raises CanExecuteChanged whenever a property of the view model changes.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public event EventHandler CanExecuteChanged;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute, INotifyPropertyChanged viewModel) : this(execute, canExecute)
        {
            viewModel.PropertyChanged += (sender, args) => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// For a change the view model does not announce, such as one inside an item of a list.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter)
        {
            if (CanExecute(parameter)) _execute(parameter);
        }
    }
}
