/*
 * Cached completed Task<bool> values, so synchronous rule checks can return true or false without
 * allocating a new task.
 */
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

// ReSharper disable once CheckNamespace

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    [ExcludeFromCodeCoverage]
    public static class TaskConstants
    {
        public static Task<bool> True { get; } = Task.FromResult(true);
        public static Task<bool> False { get; } = Task.FromResult(false);
    }
}
