/*
 * Splits a combined ChangeIndicator value into the defined members whose bits are all set, leaving
 * out None. For example, a value combining two single flags yields those two flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Amazon.CloudDrive.Services
{
    public static class ChangeIndicatorExtensions
    {
        private static readonly IEnumerable<ChangeIndicator> AllFlags = Enum.GetValues(typeof(ChangeIndicator)).Cast<ChangeIndicator>();

        public static IEnumerable<ChangeIndicator> SetFlagsToList(this ChangeIndicator change)
        {
            return AllFlags.Where(e => e != ChangeIndicator.None && change.HasFlag(e));
        }
    }
}
