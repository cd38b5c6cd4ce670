/*
 * Lets a property store its own setting under its own name. CallerMemberName fills in name, so
 * AutoGet called inside a property named BatchId reads the BatchId setting. The stats class holds
 * a count and a byte total of completed transfers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Amazon.CloudDrive.Database;

public static class SettingsDatabaseExtensions
{
    [CanBeNull]
    public static T AutoGet<T>(this ISettingsDatabase db, [CanBeNull] T defaultValue = default,
        [CallerMemberName]
        [NotNull]
        string name = null)
    {
        if (db == null)
        {
            throw new ArgumentNullException(nameof(db), "[NullGuard] db is null.");
        }
        return db.Get<T>(name, defaultValue);
    }

    /// <summary>
    /// Passing name explicitly overrides the caller's member name.
    /// </summary>
    public static bool AutoSet<T>(this ISettingsDatabase db, [CanBeNull] T value,
        [CallerMemberName]
        [NotNull]
        string name = null)
    {
        if (db == null)
        {
            throw new ArgumentNullException(nameof(db), "[NullGuard] db is null.");
        }
        return db.Set<T>(name, value);
    }
}

[ExcludeFromCodeCoverage]
public class TransferCompletedStats
{
    public int TransferCompletedCount { get; set; }
    public long TransferCompletedBytes { get; set; }
}
