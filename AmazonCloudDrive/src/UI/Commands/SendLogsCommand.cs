/*
 * Sends diagnostic logs for processing at the user's request and allows only one send at a time.
 * Execute starts ExecuteAsync in the background. ExecuteAsync takes a flag through Interlock,
 * publishes a GetReportEvent and sends the logs on a pool thread. The flag is released in a
 * finally block, and if the About window is open a success or failure dialog follows. CanExecute
 * returns false while the flag is held.
 */
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Diagnostics.Sinks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI.AboutWindow;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI.Commands
{
    public class SendLogsCommand : CommandBase
    {
        readonly IAmazonLogs _logs;
        readonly IAboutWindowService _service;
        readonly IEventService _eventService;
        /// <summary>
        /// Lock flag shared by ExecuteAsync and CanExecute, and only ever passed by ref to
        /// Interlock.
        /// </summary>
        long _sendLogsLock;

        public SendLogsCommand(IAboutWindowService service, IAmazonLogs logs, IEventService eventService)
        {
            _service = service;
            _logs = logs;
            _eventService = eventService;
        }

        public override void Execute(object parameter)
        {
            ExecuteAsync().InBackground();
        }

        public async Task ExecuteAsync()
        {
            // A call made while a send is running returns here without publishing or sending
            // anything.
            if (!Interlock.TryLock(ref _sendLogsLock))
            {
                return;
            }

            _eventService.Publish(new GetReportEvent());

            await Task.Run(async () =>
            {
                bool success = false;
                try
                {
                    // If SendLogsForProcessing throws, success stays false, so the finally block
                    // can still show the failure dialog before the exception leaves the task.
                    success = await _logs.SendLogsForProcessing().ConfigureAwait(false);
                }
                finally
                {
                    // The flag is freed before any dialog is awaited, so a new send can start
                    // while the result dialog is still open.
                    Interlock.Unlock(ref _sendLogsLock);
                    if (_service.IsOpen)
                    {
                        if (success)
                        {
                            // Both dialogs map a true result from ShowWarning to
                            // PositiveActionClicked and false to CancelClicked; this method does
                            // not use the result.
                            await _service.ShowModalDialog(async d => await d.ShowWarning(Strings.clouddrive_desktop_send_logs_success_dialog_title, Strings.clouddrive_desktop_send_logs_success_dialog_message).ConfigureAwait(false) ? DialogResult.PositiveActionClicked : DialogResult.CancelClicked).ConfigureAwait(false);
                        }
                        else
                        {
                            await _service.ShowModalDialog(async d => await d.ShowWarning(Strings.clouddrive_desktop_send_logs_failure_dialog_title, Strings.clouddrive_desktop_send_logs_failure_dialog_message).ConfigureAwait(false) ? DialogResult.PositiveActionClicked : DialogResult.CancelClicked).ConfigureAwait(false);
                        }
                    }
                }
            }).ConfigureAwait(false);
        }

        public override bool CanExecute(object parameter)
        {
            return !Interlock.IsLocked(ref _sendLogsLock);
        }
    }
}
