/*
 * Fetches the latest changes on demand and publishes through observables: completion, change
 * counts, changed nodes as lists of JObject, and a stuck signal. IsGettingChanges and
 * ForceColdBoot sit alongside them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.Services;

public interface ICloudDriveChangesService
{
    public Task<bool> GetLatestChanges();

    public IObservable<bool> Completed { get; }

    public IObservable<long> ChangesFound { get; }

    public IObservable<List<JObject>> NodesChanged { get; }

    public IObservable<bool> GetChangesStuck { get; }

    bool IsGettingChanges { get; }

    void ForceColdBoot();
}
