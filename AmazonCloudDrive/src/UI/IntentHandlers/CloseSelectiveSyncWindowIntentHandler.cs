/*
 * Handles a CloseSelectiveSyncWindowIntent by calling Close on the selective sync window service
 * that is injected through the constructor.
 */
using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.SelectiveSync;
using Autofac;


namespace Amazon.CloudDrive.UI.IntentHandlers
{
    /// <summary>
    /// Closes the selective sync window and does nothing else.
    /// </summary>
    public class CloseSelectiveSyncWindowIntentHandler : IntentEventHandler<CloseSelectiveSyncWindowIntent>
    {
        private readonly ISelectiveSyncWindowService _selectiveSyncWindowService;

        public CloseSelectiveSyncWindowIntentHandler(ISelectiveSyncWindowService selectiveSyncWindowService)
        {
            // Rejects a null service at construction, so Execute can call it without checking.
            _selectiveSyncWindowService = selectiveSyncWindowService ?? throw new ArgumentNullException(nameof(selectiveSyncWindowService));
        }

        protected override void Execute(CloseSelectiveSyncWindowIntent value)
        {
             // The intent value is not read; every intent of this type leads to the same Close
             // call.
             _selectiveSyncWindowService.Close();
        }
    }
}
