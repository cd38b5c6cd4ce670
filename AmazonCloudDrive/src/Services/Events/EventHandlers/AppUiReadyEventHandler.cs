using System;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI.StartupWindow;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    /// <summary>
    /// Event Handler for <see cref="AppUiReadyEvent"/> 
    /// 
    /// This is an implicitly used class. It is used by dependency injection in App.cs.
    /// </summary>
    public class AppUiReadyEventHandler : CloudDriveEventHandler<AppUiReadyEvent>
    {
        private readonly IStartupWindowService _startupWindowService;

        public AppUiReadyEventHandler(IStartupWindowService startupWindowService)
        {
            if (startupWindowService == null) throw new ArgumentNullException(nameof(startupWindowService));
            _startupWindowService = startupWindowService;
        }
        
        public override void OnNext(AppUiReadyEvent value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Each ready event calls FinishStartup, and nothing here guards against a second call.
            _startupWindowService.FinishStartup();
        }
    }
}
