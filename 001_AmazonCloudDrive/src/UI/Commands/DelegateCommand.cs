using JetBrains.Annotations;
using System;

namespace Amazon.CloudDrive.UI.Commands
{
    /// <summary>
    /// Command that delegates both the run check and the action to delegates supplied at
    /// construction; both are required, so neither member ever has to handle a missing delegate.
    /// </summary>
    public class DelegateCommand : CommandBase
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute), $"[NullGuard] {nameof(execute)} is null.");
            }
            
            if (canExecute == null)
            {
                throw new ArgumentNullException(nameof(canExecute), $"[NullGuard] {nameof(canExecute)} is null.");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// The parameter may be null and is passed through unchanged, so each delegate must accept
        /// null itself.
        /// </summary>
        public override bool CanExecute([CanBeNull] object parameter) => _canExecute.Invoke(parameter);
        public override void Execute([CanBeNull] object parameter) => _execute.Invoke(parameter);
    }
}
