/*
 * Exposes active weblab names as a fresh immutable copy of the private list on each read, so
 * callers cannot change the list.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Amazon.CloudDrive.Services.Weblab
{
    public class WeblabRegistry : IWeblabRegistry
    {
        public IEnumerable<string> ActiveWeblabNames => _activeWeblabs.ToImmutableList();
        private readonly List<string> _activeWeblabs = new List<string>();
    }
}
