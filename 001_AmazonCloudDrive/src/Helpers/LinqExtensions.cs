using System.Collections.Generic;

namespace Amazon.CloudDrive.Helpers
{
    public static class LinqExtensions
    {
        /// <summary>
        /// A sequence of the one item, for the calls that take a list.
        /// </summary>
        public static IEnumerable<T> FromSingle<T>(this T item)
        {
            yield return item;
        }
    }
}
