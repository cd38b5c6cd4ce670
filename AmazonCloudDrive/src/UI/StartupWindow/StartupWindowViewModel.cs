/*
 * Supplies the startup window with a progress fraction and the customer's name. Progress comes
 * from StartupTaskManager's progress stream on the main thread. The name is read from the customer
 * info each time a customer-settings event appears. Both setters raise change notifications only
 * when the value differs, and every subscription is held in _scope until Dispose.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.StartupTasks;
using AutofacExtensions = Amazon.CloudDrive.AutofacExtensions;
using System.Net;

namespace Amazon.CloudDrive.UI.StartupWindow
{
    [ExcludeFromCodeCoverage]
    public class StartupWindowViewModel : ReactiveLiteObject
    {
        /// <summary>
        /// Checked for each progress value; once FinishStartup clears it, later values are dropped.
        /// </summary>
        private bool _observeForProgressChanged;
        private double _progress;
        private string _customerName;

        private readonly CompositeDisposable _scope;
        private readonly IObservable<ICloudDriveEvent> _events;
        private readonly Mutable<ICustomerInfo> _customerInfo;

        public StartupWindowViewModel(IObservable<ICloudDriveEvent> events, Mutable<ICustomerInfo> customerInfo)
        {
            if (events == null) { throw new ArgumentNullException(nameof(events), @"[NullGuard] events is null."); }
            if (customerInfo == null) { throw new ArgumentNullException(nameof(customerInfo), @"[NullGuard] customerInfo is null."); }
            _observeForProgressChanged = true;
            _scope = new CompositeDisposable();
            _customerInfo = customerInfo;
            _events = events;

            WireEvents();
        }

        private void WireEvents()
        {
            _events.OfType<CustomerSettingsAvailableEvent>()
                .Select(_ => _customerInfo.TryInvoke())
                .Subscribe(UpdateCustomerInfo).WithScope(_scope);

            StartupTaskManager.ProgressChanged
                        .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                        .Where(_ => _observeForProgressChanged)
                        .Subscribe(progress =>
                        {
                            Progress = progress;
                        }).WithScope(_scope);
        }

        public double Progress
        {
            get => _progress;
            private set => RaiseAndSetIfChanged(ref _progress, value);
        }

        public string CustomerName
        {
            // Stored raw and decoded on each read, so a stored "A &amp; B" reads as "A & B".
            get => WebUtility.HtmlDecode(_customerName);
            private set => RaiseAndSetIfChanged(ref _customerName, value); 
        }

        public void FinishStartup()
        {
            _observeForProgressChanged = false;
            // The flag is cleared first, so no later task progress overwrites this final value.
            // Because the flag is checked after the hop to the main thread, values already queued
            // there are dropped too.
            Progress = double.MaxValue;
        }

        private void UpdateCustomerInfo(ICustomerInfo customerInfo)
        {
            if (customerInfo == null)
            {
                return;
            }
            CustomerName = customerInfo.Name;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
