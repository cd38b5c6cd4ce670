/*
 * Runs a command only after its CanExecute check passes, and tells the caller whether it ran.
 */
namespace Amazon.CloudDrive.Helpers
{
    using System;
    using System.Windows.Input;

    public static class CommandExtensions
    {
        public static bool TryExecute(this ICommand command, object parameter)
        {
            if (command == null) throw new ArgumentNullException("command");
            // A null parameter is rejected even if the command itself would accept null.
            if (parameter == null) throw new ArgumentNullException("parameter");

            if (!command.CanExecute(parameter))
            {
                return false;
            }

            command.Execute(parameter);
            return true;
        }
    }
}
