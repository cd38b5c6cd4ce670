using System;
using System.Windows.Input;

namespace Amazon.CloudDrive.UI.Commands
{
    /// <summary>
    /// Base of the UI commands: a command can run unless a subclass says otherwise.
    /// </summary>
    public abstract class CommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public virtual bool CanExecute(object parameter) => true;

        public abstract void Execute(object parameter);

        protected void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
