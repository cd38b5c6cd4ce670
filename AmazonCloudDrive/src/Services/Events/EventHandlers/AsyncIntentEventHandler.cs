/*
 * Runs a user-intent handler's ExecuteAsync for each event. If the task faults, the continuation
 * writes a crash log under the intents crash metric, tagged with the concrete intent type name,
 * instead of passing the fault on to the caller.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.UI;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public abstract class AsyncIntentEventHandler<TIntent> : AsyncCloudDriveEventHandler<TIntent>
        where TIntent : UserIntentEvent
    {
        protected abstract Task ExecuteAsync(TIntent value);

        public override async Task OnNext(TIntent value)
        {
            await ExecuteAsync(value)
                .ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        App.WriteCrashLog(HealthMetrics.Crash.Intents, t.Exception, value.GetType().ToString());
                    }
                })
                .ConfigureAwait(false);
        }
    }
}
