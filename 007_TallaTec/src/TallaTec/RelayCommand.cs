/*
 * An ICommand that holds a display Text and delegates Execute to a required action. CanExecute
 * uses an optional predicate; when that predicate is null, the command is always enabled.
 * CanExecuteChanged forwards to CommandManager.RequerySuggested, so WPF re-queries the state on
 * its own triggers instead of the command raising the event.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace TallaTec
{
    public class RelayCommand : ICommand
    {
        //
        // Constructor
        //
        public RelayCommand(string text, Action<object> execute) : this(text, execute, null)
        {
        }

        public RelayCommand(string text, Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                // Execute calls the action without a null check, so the action is required here.
                // The canExecute predicate may be null.
                throw new ArgumentNullException("execute");
            }
            Text = text;
            _execute = execute;
            _canExecute = canExecute;
        }

        #region ICommand Members

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers go straight to CommandManager.RequerySuggested, so this class never raises
            // the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        #endregion

        //
        // Properties
        //
        public string Text { get; private set; }

        //
        // Fields
        //
        readonly Action<object> _execute;
        readonly Predicate<object> _canExecute;
    }
}
