/*
 * Disposable menu bar controller with an Initialize step, the app menu, and an observable of
 * whether the menu is open.
 */
using System;
using AppKit;

namespace Amazon.CloudDrive.Services.MenuBar
{
    public interface IMenuBarController : IDisposable
    {
        void Initialize();
        NSMenu AppMenu { get; }
        IObservable<bool> MenuOpen { get; }
    }
}
