/*
 * Lets a caller pick a cloud node, delivering its id through an observable.
 */
using System;

namespace Amazon.CloudDrive.Services.ManualUpload
{
    public interface ICloudNodeProvider
    {
        IObservable<string> PickNode();
    }
}
