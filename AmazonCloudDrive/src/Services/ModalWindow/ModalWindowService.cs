using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.UI;

namespace Amazon.CloudDrive.Services.ModalWindow
{
    public class ModalWindowService : IModalWindowService
    {
        public ModalWindowService(Mutable<ICustomerSettings> customerSettings, IWeblabManager weblabManager, IClock clock)
        {
            App.NullGuard(customerSettings, weblabManager, clock);

            _customerSettings = customerSettings;
            _weblabManager = weblabManager;
            _clock = clock;
        }

        private readonly Mutable<ICustomerSettings> _customerSettings;
        private readonly IWeblabManager _weblabManager;
        private readonly IClock _clock;

        /// <summary>
        /// Attempts to present a modal view when a user performs certain actions.
        /// If customer chooses to dismiss a modal view, it will be dismissed forever.
        /// ShouldShowModal will return false when a modal view has been seen within <c>days</c> days or customer has chosen to dismissed the modal
        /// otherwise return true;
        /// </summary>
        /// <param name="modalWindowGuid">The modal window's unique GUID to track; This value will be converted to lower case.</param>
        /// <param name="weblabName">Determines if the modal view should be shown, used for an A/B test.</param>
        /// <param name="days">Determines if the modal should be able to show again X days after it has been showed.
        /// For X = 0, modal window can be shown repeatedly </param>
        /// <returns>Returns true if modal window could present; Otherwise return false.</returns>
        public async Task<bool> ShouldShowModal(string modalWindowGuid, int days, string weblabName = null)
        {
            App.NullGuard(modalWindowGuid);

            if (weblabName != null)
            {
                var assignment = await _weblabManager.GetTreatmentAssignment(weblabName);

                // Any arm other than "T1", including control, hides the dialog.
                if (assignment.Treatment != "T1")
                {
                    return false;
                }
            }

            // Without customer settings nothing can be tracked, so the dialog stays hidden.
            var customerSettings = _customerSettings.Invoke();
            if (customerSettings == null)
            {
                return false;
            }

            // Keys are lowercased on both read and write, so GUIDs differing only in case share
            // one entry.
            var customerModalViewSettingFound = customerSettings.ModalViews.TryGetValue(modalWindowGuid.ToLower(), out var customerModalViewSetting);

            // No entry means the dialog was never closed, so it shows immediately.
            if (!customerModalViewSettingFound)
            {
                return true;
            }

            if (customerModalViewSetting.DoNotShowAgain)
            {
                return false;
            }

            // For example, last seen at noon with days = 3 shows again from noon three days later;
            // with days = 0 it shows whenever asked.
            return _clock.Now >= customerModalViewSetting.LastSeenTime.AddDays(days);
        }

        public void UpdateCustomerSettings(string modalWindowGuid, bool doNotShowAgain)
        {
            App.NullGuard(modalWindowGuid);

            var customerSettings = _customerSettings.Invoke();

            // With no settings the close is not recorded, so the dialog may appear again.
            if (customerSettings == null) return;

            var customerModalViewCustomerSetting = customerSettings.ModalViews;
            customerModalViewCustomerSetting[modalWindowGuid.ToLower()] = new ModalViewCustomerSetting()
            {
                LastSeenTime = _clock.Now,
                DoNotShowAgain = doNotShowAgain
            };
            // Assigned back to the property so that its setter runs, not only the in-place
            // dictionary change.
            customerSettings.ModalViews = customerModalViewCustomerSetting;
        }
    }
}
