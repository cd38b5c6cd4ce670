/*
 * When no refresh token file exists in local storage, deletes the thumbnail cache folder with all
 * its contents and recreates it empty.
 */
using System.IO;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks
{
    public class UnregisteredUserCacheCleaningTask : StartupTask
    {
        private readonly string _refreshTokenFilePath;

        public UnregisteredUserCacheCleaningTask(IAppInfo appInfo)
        {
            Guard.NotNull(appInfo, nameof(appInfo));

            _refreshTokenFilePath = Path.Combine(appInfo.LocalStoragePath, "amzp-rt");
        }

        protected override Task<bool> InternalShouldRun(StartupContext args)
        {
            // Only the file's presence is checked, not its contents.
            return Task.FromResult(!File.Exists(_refreshTokenFilePath));
        }

        protected override Task InternalRun(StartupContext args)
        {
            // Any failure in deleting or recreating is swallowed, and the task still completes as
            // successful.
            try
            {
                Directory.Delete(Constants.ThumbnailPath, true);
                Directory.CreateDirectory(Constants.ThumbnailPath);
            }
            catch
            {
                //logging not available yet
            }

            return Task.FromResult(true);
        }
    }
}
