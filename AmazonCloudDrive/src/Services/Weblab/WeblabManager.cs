/*
 * Keeps a local cache of weblab treatment assignments in step with a remote weblab service, and
 * answers treatment lookups from it. InitializeWeblabs seeds each active name with a control "C"
 * assignment and purges cached names that are no longer active; UpdateAllCacheFromService then
 * asks the service for every cached name. A lookup checks the enabled setting, then
 * App.WeblabOverrides, then the cache, and waits on the service only on a cache miss; an expired
 * cached entry is still returned while a refresh runs without being awaited. Every service reply,
 * from assignment fetches or trigger recording, goes through SaveAndPurgeAssignments. Apart from
 * null-argument checks, most failures are logged, counted as health metrics and returned as null
 * or false instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Weblab.Model;
using JetBrains.Annotations;
using Serilog;
using Trigger = Amazon.CloudDrive.Services.Weblab.Model.Trigger;

namespace Amazon.CloudDrive.Services.Weblab
{
    public class WeblabManager : IWeblabManager
    {
        private readonly IWeblabService _weblabService;
        private readonly IWeblabCache _weblabCache;
        private readonly IAppSettings _appSettings;
        private readonly IHealthMetricService _healthMetricService;
        private readonly ILogger _logger;

        /// <summary>
        /// All five dependencies are required; a null one throws ArgumentNullException before any
        /// field is assigned.
        /// </summary>
        public WeblabManager(IWeblabService weblabService, IWeblabCache weblabCache, IAppSettings appSettings,
            IHealthMetricService healthMetricService, ILogger logger)
        {
            if (weblabService == null)
                throw new ArgumentNullException("weblabService", "[NullGuard] weblabService is null.");
            if (weblabCache == null)
                throw new ArgumentNullException("weblabCache", "[NullGuard] weblabCache is null.");
            if (appSettings == null)
                throw new ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");
            if (healthMetricService == null)
                throw new ArgumentNullException("healthMetricService",
                    "[NullGuard] healthMetricService is null.");
            if (logger == null) throw new ArgumentNullException("logger", "[NullGuard] logger is null.");

            _weblabService = weblabService;
            _weblabCache = weblabCache;
            _appSettings = appSettings;
            _healthMetricService = healthMetricService;
            _logger = logger;
        }

        public void InitializeWeblabs(IEnumerable<string> activeWeblabNames)
        {
            if (activeWeblabNames == null)
                throw new ArgumentNullException("activeWeblabNames", "[NullGuard] activeWeblabNames is null.");

            // When true, an entry already in the cache, for example an assignment saved by an
            // earlier service fetch, is left alone; when false, every active weblab is reset to
            // "C" on each call.
            var keepExistingCache = _appSettings.WeblabInitializationKeepExistingCache;

            try
            {
                // activeWeblabNames is enumerated here and again by Contains for each cached name
                // below, so a lazily built sequence is evaluated many times.
                foreach (var weblabName in activeWeblabNames)
                {
                    // Do not initialize the weblab if already existed and control cache is still to be kept.
                    if (_weblabCache.TryGet(weblabName, out _) && keepExistingCache)
                    {
                        continue;
                    }

                    var assignment = new Assignment("C"); // Everyone is C before we get actual weblab cache from service.
                    _weblabCache.Save(weblabName, assignment);
                }

                var cachedWeblabNames = _weblabCache.GetAll().Keys;
                
                foreach (var cachedWeblabName in cachedWeblabNames)
                {
                    // The match ignores case, so a cached "ABC" is kept when "abc" is active; only
                    // names matching no active name in any casing are purged.
                    if (!activeWeblabNames.Contains(cachedWeblabName, StringComparer.InvariantCultureIgnoreCase))
                    {
                        _weblabCache.Purge(cachedWeblabName);
                    }
                }

                // Success is recorded only if both loops finish; an exception from the cache stops
                // at the current name, leaving later names unseeded or unpurged, and records
                // Failed instead.
                _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Weblab.InitializeWeblabCache,
                    Pivots.Attempt.Success);
            }
            catch (Exception e)
            {
                _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Weblab.InitializeWeblabCache,
                    Pivots.Attempt.Failed);
                // The exception is not rethrown, so callers learn of the failure only through this
                // log entry and the Failed metric.
                _logger.Error("Error occurred when intializing weblab cache. {0}", e.Message);
            }
        }

        public async Task UpdateAllCacheFromService()
        {
            try
            {
                // Names are upper-cased before the request, and the returned assignments are saved
                // under whatever keys the service sends back. The Select is lazy and runs when the
                // service call enumerates it.
                var cachedWeblabNames = _weblabCache.GetAll().Keys.Select(k => k.ToUpperInvariant());
                var assignments = await GetAssignmentsFromService(cachedWeblabNames).ConfigureAwait(false);

                // Null covers a non-success status, a 204 reply, an exception inside the fetch,
                // and a successful reply whose Assignments is null; an empty dictionary still
                // counts as success.
                if (assignments != null)
                {
                    _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Weblab.UpdateAllCacheFromService,
                        Pivots.Attempt.Success);
                }
                else
                {
                    _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Weblab.UpdateAllCacheFromService,
                        Pivots.Attempt.Failed);
                }
            }
            catch (Exception e)
            {
                _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Weblab.UpdateAllCacheFromService,
                    Pivots.Attempt.Failed);
                _logger.Error("Error occurred when updating weblab cache. {0}", e.Message);
            }
        }

        /// <summary>
        /// Returns null when weblabs are disabled, when anything throws, or when neither cache nor
        /// service yields an assignment.
        /// </summary>
        [CanBeNull]
        public async Task<Assignment> GetTreatmentAssignment(string weblabName)
        {
            if (weblabName == null)
                throw new ArgumentNullException("weblabName", "[NullGuard] weblabName is null.");

            try
            {
                // This check runs before the override lookup, so turning weblabs off also disables
                // overrides.
                if (!_appSettings.WeblabEnabled)
                {
                    return null;
                }

                // Override weblab if necessary
                if (App.WeblabOverrides.TryGetValue(weblabName, out var overrideTreatment))
                {
                    _logger.Information("Overriding " + weblabName + " with treatment " + overrideTreatment);
                    // An override is returned without touching the cache or service, and only
                    // Treatment is set on it.
                    return new Assignment
                    {
                        Treatment = overrideTreatment,
                    };
                }

                return await InnerGetTreatmentAssignment(weblabName).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // InnerGetTreatmentAssignment catches its own exceptions, so this catch mostly
                // covers reading settings and the override table.
                _logger.Error(e, "Failed to get treatment for weblab " + weblabName + ".");
                return null;
            }
        }

        [CanBeNull]
        public async Task<Assignment> GetTreatmentAssignmentAndRecordTrigger(string weblabName)
        {
            if (weblabName == null)
                throw new ArgumentNullException("weblabName", "[NullGuard] weblabName is null.");

            // A trigger is recorded only when an assignment was found and its MayTrigger is true.
            // The bool from RecordTrigger is discarded, so the assignment is returned even if
            // recording failed.
            var assignment = await GetTreatmentAssignment(weblabName).ConfigureAwait(false);
            if (assignment?.MayTrigger ?? false)
            {
                await RecordTrigger(weblabName, assignment).ConfigureAwait(false);
            }

            return assignment;
        }

        /// <summary>
        /// Returns true on a 204 reply, or on a 200 reply in which the weblab appears in neither
        /// Assignments nor InvalidWeblabs; every other outcome returns false and adds a
        /// RecordTriggerFailed metric.
        /// </summary>
        public async Task<bool> RecordTrigger(string weblabName, Assignment assignment)
        {
            if (weblabName == null)
                throw new ArgumentNullException("weblabName", "[NullGuard] weblabName is null.");
            if (assignment == null)
                throw new ArgumentNullException("assignment", "[NullGuard] assignment is null.");
        
            try
            {
                // An assignment whose MayTrigger is false is rejected without calling the service.
                if (assignment == null || !assignment.MayTrigger)
                {
                    _logger.Error($"Cannot record trigger for weblab {weblabName}, assignment is {(assignment == null ? "null" : "not null")}.");
                    _healthMetricService.AddHealthMetric(HealthMetrics.Weblab.RecordTriggerFailed);
                    return false;
                }

                // The allocation version goes with the treatment; per the 200 branch below, a
                // weblab that comes back in Assignments is treated as outdated.
                var trigger = new Trigger
                {
                    Weblab = weblabName, 
                    Treatment = assignment.Treatment, 
                    AllocationVersion = assignment.AllocationVersion
                };

                var response = await _weblabService.RecordTriggers(trigger.FromSingle()).ConfigureAwait(false);
                if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    return true;
                }
                else if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The cache is updated before the result is decided, so a rejected trigger
                    // still leaves the newer assignment, or the purge, in place for the next
                    // lookup. If either dictionary in the reply is null, ContainsKey throws and
                    // the catch below returns false after this update.
                    SaveAndPurgeAssignments(response.Data);

                    if (response.Data.Assignments.ContainsKey(weblabName) || response.Data.InvalidWeblabs.ContainsKey(weblabName))
                    {
                        _healthMetricService.AddHealthMetric(HealthMetrics.Weblab.RecordTriggerFailed);
                        _logger.Error("Trigger is not recorded for weblab " + weblabName + " because assignment is outdated or invalid.");
                        return false;
                    }
                    return true;
                }

                // Any other status, including other 2xx codes, ends here as a failure.
                _healthMetricService.AddHealthMetric(HealthMetrics.Weblab.RecordTriggerFailed);
                _logger.Error($"RecordTriggers error for {weblabName}, details {response.ErrorDetails}.");
                return false;
            }
            catch (Exception e)
            {
                _healthMetricService.AddHealthMetric(HealthMetrics.Weblab.RecordTriggerFailed);
                _logger.Error("Error occurred when record trigger for {0}. {1}", weblabName, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Records an Attempt metric on entry and Success or Failed on exit, and returns null on
        /// exception.
        /// </summary>
        private async Task<Assignment> InnerGetTreatmentAssignment(string weblabName)
        {
            try
            {
                _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Weblab.TryGetAssignmentAttempt,
                    Pivots.Attempt.Attempt);

                Assignment assignment;

                // Find from cache
                var cachedAssignment = GetAssignmentFromCache(weblabName);

                // A "C" entry seeded by InitializeWeblabs counts as a hit here, so a lookup
                // returns it without waiting on the service.
                if (cachedAssignment != null)
                {
                    // If cached assignment has expired, do not wait anymore for the assignment to be refreshed.
                    var isCachedAssignmentExpired = cachedAssignment.LastUpdated
                        .Add(TimeSpan.FromSeconds(_appSettings.WeblabCacheTTLInSeconds)) < DateTime.Now;
                    if (isCachedAssignmentExpired)
                    {
                        _healthMetricService.AddHealthMetric(HealthMetrics.Weblab.WeblabCacheRefreshAssignment);
                        _logger.Information(
                            $"Cached treatment for {weblabName} ({cachedAssignment.Treatment}) has expired, refreshing.");
                        // This is fire and forget, no need to wait.
                        GetAssignmentsFromService(weblabName.FromSingle());
                    }

                    // The cached value is returned even when expired; the refresh started above
                    // saves its result to the cache for later lookups, and its exceptions are
                    // caught inside GetAssignmentsFromService.
                    assignment = cachedAssignment;
                }
                else
                {
                    // Waiting service for latest assignment.
                    var assignments = await GetAssignmentsFromService(weblabName.FromSingle()).ConfigureAwait(false) ??
                                      new Dictionary<string, Assignment>();
                    // A null service result becomes an empty dictionary, so TryGetValue simply
                    // leaves assignment null instead of throwing.
                    assignments.TryGetValue(weblabName, out assignment);
                }

                // A lookup that finds nothing counts as Failed even though nothing threw.
                Pivots.Attempt successAttempt = assignment == null
                    ? Pivots.Attempt.Failed
                    : Pivots.Attempt.Success;
                _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Weblab.TryGetAssignmentAttempt,
                    successAttempt);
                return assignment;
            }
            catch (Exception e)
            {
                _healthMetricService.AddHealthMetric(HealthMetrics.Weblab.GetAssignmentException);
                _logger.Error("Error occurred when fetch assignment for {0}. {1}", weblabName, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns null both on a cache miss and on an exception, each recorded under its own
        /// metric.
        /// </summary>
        private CachedAssignment GetAssignmentFromCache(string weblabName)
        {
            try
            {
                _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Weblab.WeblabCacheGetAssignment,
                    Pivots.Attempt.Attempt);
                var success = _weblabCache.TryGet(weblabName, out var assignment);
                if (!success)
                {
                    _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Weblab.WeblabCacheGetAssignment,
                        Pivots.Attempt.Failed);
                    // A miss is logged at Information level and is not treated as an error.
                    _logger.Information("Failed to retrieve treatment for " + weblabName + " from cache.");
                }
                else
                {
                    _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Weblab.WeblabCacheGetAssignment,
                        Pivots.Attempt.Success);
                }

                return assignment;
            }
            catch (Exception e)
            {
                _healthMetricService.AddHealthMetric(HealthMetrics.Weblab.GetCacheAssignmentException);
                _logger.Error("Error occurred when fetching cached assignment for {0}. {1}", weblabName, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns null for a non-success status, a 204 reply or an exception; otherwise saves the
        /// reply to the cache and returns its Assignments, which may itself be null.
        /// </summary>
        private async Task<IDictionary<string, Assignment>> GetAssignmentsFromService(IEnumerable<string> weblabNames)
        {
            try
            {
                _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Weblab.WeblabServiceGetAssignment,
                    Pivots.Attempt.Attempt);
                var response = await _weblabService.GetWeblabAssignments(weblabNames).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Weblab.WeblabServiceGetAssignment,
                        Pivots.Attempt.Failed);
                    _logger.Error(
                        $"Error occurred when fetching assignment for {string.Join(",", weblabNames.ToArray())} from service, details {response.ErrorDetails}.");
                    return null;
                }

                // 204 is itself a success code and passes the check above, so it needs its own
                // branch so that Data is never read for it.
                if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Weblab.WeblabServiceGetAssignment,
                        Pivots.Attempt.NoContent);
                    _logger.Information("GetWeblabAssignments no content returned for " +
                                        string.Join(",", weblabNames.ToArray()) + ".");
                    return null;
                }

                _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Weblab.WeblabServiceGetAssignment,
                    Pivots.Attempt.Success);
                SaveAndPurgeAssignments(response.Data);
                return response.Data.Assignments;
            }
            catch (Exception e)
            {
                _healthMetricService.AddHealthMetric(HealthMetrics.Weblab.GetServiceAssignmentException);
                _logger.Error(
                    $"Error occurred when fetching assignment for {string.Join(",", weblabNames.ToArray())} from service, details {e.Message}.");
            }

            return null;
        }

        /// <summary>
        /// Purge runs before save, so a weblab listed in both dictionaries ends up saved: "X" is
        /// purged, then stored again from Assignments.
        /// </summary>
        private void SaveAndPurgeAssignments(GetWeblabAssignmentsResponse response)
        {
            PurgeAssignments(response.InvalidWeblabs);
            SaveAssignment(response.Assignments);
        }

        private void PurgeAssignments(IDictionary<string, string> invalidWeblabs)
        {
            // A null dictionary is treated as empty.
            foreach (var invalidWeblabKeyValue in invalidWeblabs ?? new Dictionary<string, string>())
            {
                _weblabCache.Purge(invalidWeblabKeyValue.Key);
            }
        }

        private void SaveAssignment(IDictionary<string, Assignment> assignments)
        {
            foreach (var assignmentKeyValue in assignments ?? new Dictionary<string, Assignment>())
            {
                var weblabName = assignmentKeyValue.Key;
                var assignment = assignmentKeyValue.Value;
                // Entries with a null or empty name or a null assignment are skipped without
                // logging.
                if (!string.IsNullOrEmpty(weblabName) && assignment != null)
                {
                    _weblabCache.Save(weblabName, assignment);
                }
            }
        }
    }
}
