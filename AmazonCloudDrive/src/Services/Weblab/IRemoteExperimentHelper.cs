/*
 * Maps a RemoteExperiment to its treatment as a plain string.
 */
namespace Amazon.CloudDrive.Services.Weblab
{
    using Model;

    public interface IRemoteExperimentHelper
    {
        string GetTreatment(RemoteExperiment remoteExperiment);
    }
}
