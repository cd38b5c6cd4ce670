using JetBrains.Annotations;
using System;

namespace Amazon.CloudDrive.UI.Commands
{
    /// <summary>
    /// Command that delegates both the run check and the action to delegates supplied at
    /// construction; without a run check the command can always run.
    /// </summary>
    public class DelegateCommand : CommandBase
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public DelegateCommand(Action<object> execute, [CanBeNull] Func<object, bool> canExecute = null)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute), $"[NullGuard] {nameof(execute)} is null.");
            }

            _execute = execute;
            _canExecute = canExecute ?? (_ => true);
        }

        /// <summary>
        /// The parameter may be null and is passed through unchanged, so each delegate must accept
        /// null itself.
        /// </summary>
        public override bool CanExecute([CanBeNull] object parameter) => _canExecute.Invoke(parameter);
        public override void Execute([CanBeNull] object parameter) => _execute.Invoke(parameter);
    }
}
