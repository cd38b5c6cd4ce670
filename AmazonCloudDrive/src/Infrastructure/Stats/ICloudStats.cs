/*
 * Observable, disposable cloud photo and video counts with byte totals, an IsRefreshing flag, and
 * Clear and Refresh.
 */
using System;
using System.ComponentModel;

namespace Amazon.CloudDrive.Infrastructure.Stats;

public interface ICloudStats : INotifyPropertyChanging, INotifyPropertyChanged, IDisposable
{
    int PhotosCount { get; }

    long PhotosBytes { get; }

    int VideosCount { get; }

    long VideosBytes { get; }

    bool IsRefreshing { get; }

    void Clear();

    void Refresh();
}
