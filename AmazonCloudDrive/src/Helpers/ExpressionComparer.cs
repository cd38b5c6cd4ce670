using System;
using System.Collections.Generic;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// A comparer built from a comparison expression, for the sorted collections and queues that
    /// take an <see cref="IComparer{T}"/>.
    /// </summary>
    public class ExpressionComparer<T> : Comparer<T>
    {
        private readonly Func<T, T, int> _comparison;

        public ExpressionComparer(Func<T, T, int> comparison)
        {
            _comparison = comparison ?? throw new ArgumentNullException(nameof(comparison));
        }

        public override int Compare(T x, T y) => _comparison(x, y);
    }
}
