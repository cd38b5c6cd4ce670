/*
 * Batch bookkeeping for transfers, each property backed by a setting through the base class's
 * GetSetting and SaveSetting. The dates use default(DateTimeOffset) as their unset mark: null is
 * saved as default and read back as null. A stored default value therefore cannot be told apart
 * from null.
 */
using System;
using Autofac;
using Force.DeepCloner;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

namespace Amazon.CloudDrive.Database;

public abstract class TransferDatabase : BaseDatabase, ITransferDatabase
{
    public DateTimeOffset? LastBatchStartDate
    {
        get
        {
            var value = GetSetting<DateTimeOffset>();
            return value == default(DateTimeOffset) ? null : value;
        }
        set => SaveSetting(value ?? default(DateTimeOffset));
    }

    public DateTimeOffset? LastRemainingFilesReported
    {
        get
        {
            var value = GetSetting<DateTimeOffset>();
            return value == default(DateTimeOffset) ? null : value;
        }
        set => SaveSetting(value ?? default(DateTimeOffset));
    }

    public bool LastBatchCanceled
    {
        get => GetSetting(false);
        set => SaveSetting(value);
    }

    /// <summary>
    /// An empty BatchId counts as no batch, the same as null.
    /// </summary>
    public bool BatchInProgress => !string.IsNullOrEmpty(BatchId);

    public string? BatchId
    {
        get => GetSetting<string>();
        set => SaveSetting(value);
    }
}
