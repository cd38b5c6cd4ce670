/*
 * Stores weblab assignments in a dictionary held by the customer settings, keyed by the lowercased
 * weblab name. Each call fetches the settings afresh through TryInvoke. Writes change that
 * dictionary in place and then assign it back to the settings property.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Weblab.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.Weblab
{
    public class WeblabCache : IWeblabCache
    {
        private readonly Mutable<ICustomerSettings> _customerSettings;
        private readonly IClock _clock;
        private readonly ILogger _logger;

        public WeblabCache([NotNull] Mutable<ICustomerSettings> customerSettings, [NotNull] IClock clock, [NotNull] ILogger logger)
        {
            _customerSettings = customerSettings;
            _clock = clock;
            _logger = logger;
        }

        public bool TryGet([NotNull] string weblabName, [CanBeNull] out CachedAssignment assignment)
        {
            // Save and Purge lowercase names the same way, so "MyLab" and "mylab" reach one entry;
            // ToLower follows the current culture.
            weblabName = weblabName.ToLower();

            var cache = _customerSettings.TryInvoke().CachedWeblabAssignments;
            return cache.TryGetValue(weblabName, out assignment);
        }

        public IReadOnlyDictionary<string, CachedAssignment> GetAll()
        {
            return _customerSettings.TryInvoke().CachedWeblabAssignments;
        }

        public void Purge([NotNull] string weblabName)
        {
            _logger.Warning("Purging weblab cache: " + weblabName);

            weblabName = weblabName.ToLower();

            var cache = _customerSettings.TryInvoke().CachedWeblabAssignments;

            cache.TryRemove(weblabName, out _);

            // Reassigning the changed dictionary runs the settings property's setter instead of
            // relying only on the in-place change.
            _customerSettings.TryInvoke().CachedWeblabAssignments = cache;
        }

        public void Purge()
        {
            _logger.Warning("Purging all weblab cache");

            var cache = _customerSettings.TryInvoke().CachedWeblabAssignments;

            cache.Clear();

            _customerSettings.TryInvoke().CachedWeblabAssignments = cache;
        }

        public void Save([NotNull] string weblabName, [NotNull] Assignment assignment)
        {
            weblabName = weblabName.ToLower();
            // The timestamp records when the assignment was cached, not when it was issued.
            var cachedAssignment = new CachedAssignment(assignment, _clock.Now);

            var cache = _customerSettings.TryInvoke().CachedWeblabAssignments;
            // The update delegate ignores the previous value, so saving "Foo" twice keeps only the
            // second assignment, under "foo".
            cache.AddOrUpdate(weblabName, cachedAssignment, (key, prevValue) => cachedAssignment);

            _customerSettings.TryInvoke().CachedWeblabAssignments = cache;
        }
    }
}
