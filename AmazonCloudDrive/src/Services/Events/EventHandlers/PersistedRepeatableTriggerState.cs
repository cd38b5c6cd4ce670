using System;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    /// <summary>
    /// Throttles a repeatable trigger across restarts: once it has succeeded it may fire again only
    /// after the repeat interval, and no more once the final date (first success plus the final
    /// interval) has passed. Both times are kept in the customer settings under the two keys.
    /// </summary>
    public class PersistedRepeatableTriggerState
    {
        private readonly ICustomerSettings _customerSettings;
        private readonly ConditionalEventHandlerKey _previousKey;
        private readonly ConditionalEventHandlerKey _finalKey;
        private readonly TimeSpan _repeatInterval;
        private readonly TimeSpan _finalInterval;
        private readonly IClock _clock;

        public PersistedRepeatableTriggerState(ICustomerSettings customerSettings, ConditionalEventHandlerKey previousKey,
            ConditionalEventHandlerKey finalKey, TimeSpan repeatInterval, TimeSpan finalInterval, IClock clock)
        {
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
            _clock = clock ?? throw new ArgumentNullException(nameof(clock));
            _previousKey = previousKey;
            _finalKey = finalKey;
            _repeatInterval = repeatInterval;
            _finalInterval = finalInterval;
        }

        public bool CanRepeat()
        {
            var handlers = _customerSettings.SatisfiedConditonalEventHandlers;
            if (!handlers.TryGetValue(_previousKey, out var previous))
            {
                return true;
            }

            var now = _clock.Now;
            if (handlers.TryGetValue(_finalKey, out var final) && now >= final)
            {
                return false;
            }

            return now >= previous + _repeatInterval;
        }

        public void TriggerSucceeded()
        {
            var handlers = _customerSettings.SatisfiedConditonalEventHandlers;
            var now = _clock.Now;
            handlers[_previousKey] = now;
            if (!handlers.ContainsKey(_finalKey))
            {
                handlers[_finalKey] = now + _finalInterval;
            }

            // Written back through the setter so the settings store sees the change.
            _customerSettings.SatisfiedConditonalEventHandlers = handlers;
        }
    }
}
