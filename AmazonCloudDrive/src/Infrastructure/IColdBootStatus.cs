/*
 * Contract for a disposable, change-notifying cold boot status with progress, state and an
 * explicit start call.
 */
using System;
using System.ComponentModel;

namespace Amazon.CloudDrive.Infrastructure;

public interface IColdBootStatus : IDisposable, INotifyPropertyChanging, INotifyPropertyChanged
{
    public double ProgressValue { get; }
    public ColdBootState ColdBootState { get; }

    public void StartObservingColdBoot();
}
