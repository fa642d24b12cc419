using System;
using System.Windows.Input;

namespace Zallevia.CPX.Control
{
    /// <summary>
    /// A command whose sole purpose is to relay its functionality to other objects by invoking delegates.
    /// The default return value for the CanExecute method is 'true'.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        #region Member

        /// <summary>
        /// Each command holds either the parameterized or the parameterless delegate. Execute runs
        /// whichever is set, and both if both were ever set.
        /// </summary>
        private readonly Action<object> _execute;
        private readonly Action _executeEasy;
        private readonly Predicate<object> _isVisiblePredicate;

        private bool _enabled;

        private readonly Predicate<object> _canExecute;
        private readonly Func<bool> _canExecuteEasy;

        #endregion

        #region Event

        /// <summary>
        /// Occurs when the target of the command invokes the
        /// <see cref="M:Zallevia.CPX.Control.DelegateCommand.RaiseCanExecuteChanged" />
        /// method.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        #endregion

        #region Properties

        /// <summary>
        /// The enable of the DelegateCommand.
        /// A command that is disabled and the <see cref="CanExecute"/> method return true, can be invoked.
        /// In other words: The <see cref="CanExecute"/> method bypass the enable property. 
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    RaiseCanExecuteChanged();
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="enabled">If true the command is enabled otherwise false.</param>
        public DelegateCommand(Action<object> execute, bool enabled)
        {
            _execute = execute;
            this.Enabled = enabled;
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="enabled">If true the command is enabled otherwise false.</param>
        public DelegateCommand(Action execute, bool enabled)
        {
            _executeEasy = execute;
            this.Enabled = enabled;
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="enabled">If true the command is enabled otherwise false.</param>
        /// <param name="visiblePredicate">The predicate the IsVisible methode will evaluate.</param>
        public DelegateCommand(Action<object> execute, bool enabled, Predicate<object> visiblePredicate)
        {
            _isVisiblePredicate = visiblePredicate;
            _execute = execute;
            this.Enabled = enabled;
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="enabled">If true the command is enabled otherwise false.</param>
        /// <param name="visiblePredicate">The predicate the IsVisible methode will evaluate.</param>
        public DelegateCommand(Action execute, bool enabled, Predicate<object> visiblePredicate)
        {
            _isVisiblePredicate = visiblePredicate;
            _executeEasy = execute;
            this.Enabled = enabled;
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="visiblePredicate">The predicate the IsVisible methode will evaluate.</param>
        public DelegateCommand(Action<object> execute, Predicate<object> canexecute, Predicate<object> visiblePredicate)
        {
            _isVisiblePredicate = visiblePredicate;
            _execute = execute;
            _canExecute = canexecute;
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="visiblePredicate">The predicate the IsVisible methode will evaluate.</param>
        public DelegateCommand(Action execute, Func<bool> canexecute, Predicate<object> visiblePredicate)
        {
            _isVisiblePredicate = visiblePredicate;
            _executeEasy = execute;
            _canExecuteEasy = canexecute;
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this._execute = execute;
            this._canExecute = canExecute;
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            this._executeEasy = execute;
            this._canExecuteEasy = canExecute;
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public DelegateCommand(Action<object> execute)
        {
            this._execute = execute;
            this.Enabled = true;
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public DelegateCommand(Action execute)
        {
            this._executeEasy = execute;
            this.Enabled = true;
        }

        #endregion

        #region Methode

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <returns>
        /// true if this command can be executed; otherwise, false.
        /// </returns>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to null.</param>
        public bool CanExecute(object parameter = null)
        {
            // The parameterless predicate wins over the parameterized one. Enabled is used only
            // when neither is given, so setting Enabled has no effect on commands built with a
            // predicate.
            if (_canExecuteEasy != null)
                return _canExecuteEasy();

            if (_canExecute != null)
                return _canExecute(parameter);

            // Commands built with a predicate never set Enabled, so it stays false for them.
            return this.Enabled;
        }

        /// <summary>
        /// Raises the <see cref="Zallevia.CPX.Control.DelegateCommand.CanExecuteChanged"/> event.
        /// This can be useful to determine when to requery CanExecute.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to null.</param>
        public void Execute(object parameter = null)
        {
            if (this._execute != null)
                _execute(parameter);
            if (this._executeEasy != null)
                _executeEasy();
        }

        /// <summary>
        /// Evaluates the predicate if the object can be visible in the UI.
        /// </summary>
        /// <param name="context">An object that uses the predicate.</param>
        /// <returns>True if the visible predicate is null, or returns true; otherwise, false.</returns>
        public bool IsVisible(object context)
        {
            return _isVisiblePredicate == null || _isVisiblePredicate(context);
        }

        #endregion
    }
}
