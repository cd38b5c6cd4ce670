/*
 * Declares the service that decides whether a modal may show and records each close. It also
 * defines the per-modal setting that is kept: the last seen time and a do-not-show-again flag,
 * both marked for JSON serialization.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.ModalWindow
{
    public interface IModalWindowService
    {
        Task<bool> ShouldShowModal(string modalWindowGuid, int days, [CanBeNull] string weblabName = null);

        void UpdateCustomerSettings(string modalWindowGuid, bool doNotShowAgain);
    }

    public struct ModalViewCustomerSetting
    {
        [JsonProperty]
        public DateTimeOffset LastSeenTime { get; set; }

        [JsonProperty]
        public bool DoNotShowAgain { get; set; }
    }
}
