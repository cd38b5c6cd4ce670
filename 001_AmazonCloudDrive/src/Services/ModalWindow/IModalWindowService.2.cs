using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.ModalWindow
{
    public interface IModalWindowService
    {
        /// <summary>
        /// weblabName is optional; with null, only the dismissal and day window apply.
        /// </summary>
        Task<bool> ShouldShowModal(string modalWindowGuid, int numDaysBeforeShowingAgain, string weblabName = null);
        /// <summary>
        /// Saves the user's "don't show again" choice for this modal.
        /// </summary>
        void UpdateCustomerSettings(string modalWindowGuid, bool doNotShowAgain);
    }
}
