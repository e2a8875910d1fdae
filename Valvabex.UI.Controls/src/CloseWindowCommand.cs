namespace Valvabex.UI.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// CommandClosingWindow Class.
    /// </summary>
    public class CloseWindowCommand : ICommand
    {
        /// <summary>
        /// Set by DialogWindow when this command is assigned to its ActionCommand or CancelCommand.
        /// </summary>
        private Window _window = null;

        #region public Window Window...

        /// <summary>
        /// Gets or sets the window.
        /// </summary>
        public Window Window
        {
            get
            {
                return _window;
            }
            set
            {
                _window = value;
            }
        }

        #endregion public Window Window...


        #region ICommand Members

        #region event EventHandler CanExecuteChanged

        /// <summary>
        /// Occurs when [can execute changed].
        /// </summary>
        public event EventHandler CanExecuteChanged;

        #endregion event EventHandler CanExecuteChanged

        #region public bool CanExecute(object parameter)...

        /// <summary>
        /// Defines the method that determines whether the command can
        /// execute in its current state.
        /// </summary>
        /// <returns></returns>
        /// <param name="parameter">Data used by the command.
        /// If the command does not require
        /// data to be passed, this object can be set to a <null>.
        /// </param>
        public bool CanExecute(object parameter)
        {
            // Always true, so a control bound to this command is never disabled by it.
            return true;
        }

        #endregion public bool CanExecute(object parameter)...

        #region public void Execute(object parameter)...

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command.
        /// If the command does not require data to be passed,
        /// this object can be set to a <null>.
        /// </param>
        public void Execute(object parameter)
        {
        }

        #endregion public void Execute(object parameter)...

        #endregion ICommand Members
    }
}
