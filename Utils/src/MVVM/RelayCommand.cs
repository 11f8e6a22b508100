/*
 * Implements ICommand by wrapping delegates so controls can bind to view-model actions. Execute
 * runs the stored action, and CanExecute consults an optional predicate, treating a missing one as
 * always enabled. The non-generic form ignores the command parameter, while the generic form casts
 * it to T. Neither class raises CanExecuteChanged by itself, so callers invoke OnCanExecuteChanged
 * when the predicate's inputs change.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Utils.MVVM
{
    public class RelayCommand : ICommand
    {
        private Action _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// Leaves _execute null, so ExecuteAction must be assigned before Execute is called;
        /// CanExecute then always returns true.
        /// </summary>
        public RelayCommand()
        {

        }
        public Action ExecuteAction
        {
            get { return _execute; }
            set { _execute = value; }
        }


        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, new EventArgs());
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    public class RelayCommand<T> : ICommand
    {
        public RelayCommand(Action<T> execute) : this(execute, null) { }

        readonly Action<T> _execute = null;
        readonly Predicate<T> _canExecute = null;
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            _execute = execute;
            _canExecute = canExecute;

        }
        public bool CanExecute(object parameter)
        {
            // A null parameter with a value-type T makes this cast throw, and a parameter of any
            // other type throws InvalidCastException.
            return _canExecute == null ? true : _canExecute((T)parameter);
        }

        public event EventHandler CanExecuteChanged;



        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }

        public void OnCanExecuteChanged()
        {
            // Raises the event on the application's dispatcher thread and blocks the caller until
            // handlers finish, so Application.Current must exist.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (CanExecuteChanged != null)
                {
                    CanExecuteChanged(this, new EventArgs());
                }
            }));
        }
    }
}
