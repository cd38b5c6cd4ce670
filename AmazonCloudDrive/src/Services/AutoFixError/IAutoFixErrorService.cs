/*
 * Contract that tries to repair an upload record's error and returns a bool.
 */
using Amazon.CloudDrive.Database.ManualUpload;

namespace Amazon.CloudDrive.Services.AutoFixError;

public interface IAutoFixErrorService {
    bool TryFixError(UploadRecord record);
}
