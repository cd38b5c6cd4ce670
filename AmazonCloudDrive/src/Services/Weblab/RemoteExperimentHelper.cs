using System;
using Amazon.CloudDrive.Services.Weblab.Model;

namespace Amazon.CloudDrive.Services.Weblab
{
    /// <summary>
    /// Maps a device to a cohort ("C", "T1" or "T2") from the CRC32 of its serial id, so the same
    /// device always lands in the same cohort for the same weights.
    /// </summary>
    public class RemoteExperimentHelper : IRemoteExperimentHelper
    {
        private readonly IAppInfo _appInfo;

        public RemoteExperimentHelper(IAppInfo appInfo)
        {
            if (appInfo == null) throw new ArgumentNullException("appInfo", "[NullGuard] appInfo is null.");

            _appInfo = appInfo;
        }

        public string GetTreatment(RemoteExperiment remoteExperiment)
        {
            if (remoteExperiment == null) throw new ArgumentNullException("remoteExperiment", "[NullGuard] remoteExperiment is null.");


            try
            {
                // The three weights are relative, not percentages: weights 50/25/25 give a scale
                // of 100, and 2/1/1 give a scale of 4.
                var totalTreatmentScale =
                    remoteExperiment.TreatmentControl + remoteExperiment.TreatmentT1 + remoteExperiment.TreatmentT2;

                // We're done if there are no valid treatment values
                if (totalTreatmentScale == 0) return "C";

                // Get the hash of the device's serial number
                var deviceSerialId = _appInfo.DeviceSerialId;
                // Reduces the hash into [0, scale); with weights 50/25/25 a hash of 1234 gives 34,
                // which falls in control.
                var deviceValue = deviceSerialId.ToCrc32() % totalTreatmentScale;

                // Make sure we have a valid device value - otherwise the result is 0.
                // We need to distinguish between an actual 0 and failure
                if (Double.IsNaN(deviceValue) || Double.IsInfinity(deviceValue))
                {
                    App.AddHealthMetricWithPivot(HealthMetrics.RemoteConfigReliability.DeviceValueOK,
                        Pivots.Reliability.Failure);
                }
                else
                {
                    App.AddHealthMetricWithPivot(HealthMetrics.RemoteConfigReliability.DeviceValueOK,
                        Pivots.Reliability.Success);
                    // Report the device value and controlgroup
                    App.AddHealthMetric(HealthMetrics.RemoteConfigReliability.DeviceValue, (long) deviceValue);
                }


                var control = remoteExperiment.TreatmentControl;
                var t1 = remoteExperiment.TreatmentT1;
                var t2 = remoteExperiment.TreatmentT2;

                // In order to let 100% of people to control returns C
                if (deviceValue < control) return "C";
                // The ranges are stacked: with 50/25/25, values 50 to 74 are T1 and 75 to 99 are
                // T2.
                if (deviceValue < control + t1) return "T1";
                if (deviceValue < control + t1 + t2) return "T2";
                // Only reached if no range matched, so the device falls back to control.
                return "C";
            }
            catch (Exception)
            {
                // Unexpected issue - let everyone be in the control cohort.
                return "C";
            }
        }
    }
}
