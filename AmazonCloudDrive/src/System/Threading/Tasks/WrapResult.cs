namespace System.Threading.Tasks
{
    /// <summary>
    ///     Wraps a task's result so the exception can't be thrown.
    /// </summary>
    /// <typeparam name="T">The return result of the task.</typeparam>
    public sealed class WrapResult<T>
    {
        /// <summary>
        ///     Indicates a successful task run.
        /// </summary>
        public bool IsSuccess { get; }

        /// <summary>
        ///     Holds the task's result on success.
        /// </summary>
        public T TaskResult { get; }

        /// <summary>
        ///     Holds the task's exception on failure.
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// Null results are rejected. For value types this check never fires.
        /// </summary>
        public WrapResult(T result)
        {
            if (result == null)
                throw new ArgumentNullException("result", "[NullGuard] result is null.");

            // Exactly one of TaskResult and Exception is set. The other keeps its default.
            IsSuccess = true;
            TaskResult = result;
        }

        public WrapResult(Exception ex)
        {
            if (ex == null)
                throw new ArgumentNullException("ex", "[NullGuard] ex is null.");

            IsSuccess = false;
            Exception = ex;
        }
    }
}
