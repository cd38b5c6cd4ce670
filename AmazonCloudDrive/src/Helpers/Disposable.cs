/*
 * Pairs a non-null value with a separate disposable so both travel together; disposing the pair
 * disposes only that second object, while Value stays readable afterwards.
 */
using System;
// [nullguard] Auto inserted

namespace Amazon.CloudDrive.Helpers
{
    public sealed class Disposable<T> : IDisposable
    {
        private readonly T _value;
        private readonly IDisposable _disposable;

        public Disposable(T value, IDisposable disposable){
            if (value == null) throw new ArgumentNullException(nameof(value), "[NullGuard] value is null.");
            if (disposable == null) throw new ArgumentNullException(nameof(disposable), "[NullGuard] disposable is null.");
            _value = value;
            _disposable = disposable;
        }

        public void Dispose()
        {
            // The value itself is never disposed by this call.
            _disposable.Dispose();
        }

        public T Value
        {
            get { return _value; }
        }
    }
}
