/*
 * Holds outage settings read from the JSON keys refresh_interval_secs and outages, with an
 * observable that publishes the changed settings.
 */
using System;

using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;

using JetBrains.Annotations;

using Newtonsoft.Json;

namespace Amazon.CloudDrive;

public interface IOutageSettings
{
    IObservable<IOutageSettings> Changed { get; }

    [JsonProperty("refresh_interval_secs")]
    int RefreshIntervalInSeconds { get; }

    [JsonProperty("outages")]
    Outages Outages { get; }
}
