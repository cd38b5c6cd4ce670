/*
 * Returns the AutoSaveRecord changes for one schedule id as a concrete List.
 */
namespace Amazon.CloudDrive.Services.Schedules;

using Amazon.CloudDrive.Database.ManualUpload;
using System.Collections.Generic;

public interface IAutoSaveCloudChanges
{
    List<AutoSaveRecord> GetCloudChanges(string scheduleId);
}
