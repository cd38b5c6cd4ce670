using System;
using Amazon.CloudDrive.UI;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    /// <summary>
    /// Base for synchronous intent handlers: subclasses implement Execute, and an exception it throws
    /// is written to the crash log instead of ending the subscription.
    /// </summary>
    public abstract class IntentEventHandler<TIntent> : CloudDriveEventHandler<TIntent>
        where TIntent : UserIntentEvent
    {
        protected abstract void Execute(TIntent value);

        public override void OnNext(TIntent value)
        {
            try
            {
                Execute(value);
            }
            catch (Exception e)
            {
                App.WriteCrashLog(HealthMetrics.Crash.Intents, e, value.GetType().ToString());
            }
        }
    }
}
