/*
 * Base view model for a full modal dialog that the user can suppress. ShouldShowModal asks the
 * modal window service, passing the subclass's identifier, repeat interval and weblab name. The
 * primary button runs the subclass hook, records a closed health metric, then closes the view.
 * Closing passes the dismiss checkbox to the subclass and to the service, which stores it with the
 * time seen. Finally it raises OnModalClose.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.ModalWindow
{
    public abstract class BaseModalViewModel : ReactiveLiteObject, IModalViewModel
    {
        private readonly IModalWindowService _modalWindowService;

        private bool _isDismissChecked;

        public BaseModalViewModel(IModalWindowService modalWindowService)
        {
            App.NullGuard(modalWindowService);

            _modalWindowService = modalWindowService;
        }

        public abstract string ModalViewGuid { get; }

        public abstract string WeblabName { get; }

        /// <summary>
        /// These are the days to wait after the modal was last seen. With 1, a modal closed at
        /// 10:00 may show again from 10:00 the next day, unless it was dismissed.
        /// </summary>
        public virtual int NumDaysBeforeShowingAgain => 1;

        public abstract ImageType ImageType { get; }

        public abstract string Title { get; }

        public abstract string SubTitle { get; }

        public abstract string HyperLinkTitle { get; }

        public abstract CloudDriveLink HyperLink { get; }

        public virtual string PrimaryButtonText => Resources.Strings.clouddrive_desktop_i_understand;

        public virtual string DismissButtonText => Resources.Strings.clouddrive_desktop_donotshowmessageagain;

        public bool IsDismissChecked
        {
            get => _isDismissChecked;
            // Change notification is raised only when the new value differs from the stored one.
            set => this.RaiseAndSetIfChanged(ref _isDismissChecked, value);
        }

        public async Task<bool> ShouldShowModal()
        {
            var result = await _modalWindowService.ShouldShowModal(ModalViewGuid, NumDaysBeforeShowingAgain, WeblabName);
            return result;
        }

        public void PrimaryButtonClick()
        {
            OnPrimaryButtonClick();
            App.AddHealthMetric(HealthMetrics.ModalView.Closed, 1);
            CloseView();
        }

        public event EventHandler OnModalClose;

        private void CloseView()
        {
            if (IsDismissChecked) App.AddHealthMetric(HealthMetrics.ModalView.DoNotShowAgain, 1);
            OnClose(IsDismissChecked);
            // Stored after OnClose runs. If the box is checked, the service's check returns false
            // from then on for this identifier.
            _modalWindowService.UpdateCustomerSettings(ModalViewGuid, IsDismissChecked);
            OnModalClose?.Invoke(this, EventArgs.Empty);
        }

        protected abstract void OnPrimaryButtonClick();

        protected abstract void OnClose(bool doNotShowAgain);
    }
}
