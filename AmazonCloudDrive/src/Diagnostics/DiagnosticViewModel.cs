/*
 * Collects cloud-drive and transfer events into an NSMutableArray exposed to Cocoa bindings under
 * the key eventsArray. The constructor subscribes to both event streams and gathers each into
 * batches. It turns every event into a ReceivedEvent on the main thread and inserts the batch at
 * index 0, so the newest batch sits at the top. Every mutator wraps its change in WillChangeValue
 * and DidChangeValue on eventsArray so bound views refresh. The subscriptions and connections all
 * go into one CompositeDisposable, which Dispose releases before the array.
 */
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events;
using AppKit;
using Foundation;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Amazon.CloudDrive.Diagnostics
{
  public class DiagnosticViewModel : NSObject
  {
    /// <summary>
    /// Holds every subscription and connection made in the constructor so that Dispose ends them
    /// together.
    /// </summary>
    private readonly CompositeDisposable _scope;
    private NSMutableArray _events;

    [Export("eventsArray")]
    public NSArray Events => _events;

    public DiagnosticViewModel([JetBrains.Annotations.NotNull] IObservable<ICloudDriveEvent> provider,
      [JetBrains.Annotations.NotNull] IObservable<ITransferEvent> transferProvider)
      : base()
    {
      this._events = new NSMutableArray();
      _scope = new CompositeDisposable();

      var eventsProvider = provider.Publish();
      var transferEventsProvider = transferProvider.Publish();

      // Buffer emits when one second passes or ten events arrive, whichever comes first, and
      // ObserveOn moves the insert onto the main thread. A second with no events gives an empty
      // batch, which inserts nothing but still raises the change notifications.
      provider.Buffer(TimeSpan.FromSeconds(1), 10)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(e =>
                    {
                      this.InsertEvents(e.Select(x => new ReceivedEvent(x)).ToArray(), 0);
                    })
                    .WithScope(this._scope);

      transferProvider.Buffer(TimeSpan.FromSeconds(1), 10)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(e =>
                            {
                              this.InsertEvents(e.Select(x => new ReceivedEvent(x)).ToArray(), 0);
                            })
                            .WithScope(this._scope);

      eventsProvider.Connect().WithScope(this._scope);
      transferEventsProvider.Connect().WithScope(this._scope);
    }

    [Export("addObject:")]
    public void AddEvent([JetBrains.Annotations.NotNull] ReceivedEvent e)
    {
      WillChangeValue("eventsArray");
      this._events.Add(e);
      DidChangeValue("eventsArray");
    }

    [Export("addObjects:")]
    public void AddEvents([JetBrains.Annotations.NotNull] ReceivedEvent[] e)
    {
      WillChangeValue("eventsArray");
      this._events.AddObjects(e);
      DidChangeValue("eventsArray");
    }

    [Export("insertObject:inEventsArrayAtIndex:")]
    public void InsertEvent(ReceivedEvent e, nint index)
    {
      WillChangeValue("eventsArray");
      this._events.Insert(e, index);
      DidChangeValue("eventsArray");
    }

    [Export("insertObjects:inEventsArrayAtIndex:")]
    public void InsertEvents(ReceivedEvent[] e, nint index)
    {
      WillChangeValue("eventsArray");
      // The index set covers e.Length consecutive slots starting at index, one for each inserted
      // object. For three events at 0, the new items fill slots 0 to 2 and the older ones move
      // down by three.
      this._events.InsertObjects(e, NSIndexSet.FromNSRange(new NSRange(index, e.Length)));
      DidChangeValue("eventsArray");
    }

    [Export("removeObjectFromEventsArrayAtIndex:")]
    public void RemoveEvent(nint index)
    {
      WillChangeValue("eventsArray");
      this._events.RemoveObject(index);
      DidChangeValue("eventsArray");
    }

    [Export("setEventsArray:")]
    public void SetEvents([JetBrains.Annotations.NotNull] NSMutableArray array)
    {
      WillChangeValue("eventsArray");
      this._events = array;
      DidChangeValue("eventsArray");
    }

    protected override void Dispose(bool disposing)
    {
      this._scope.Dispose();
      this._events?.Dispose();
      this._events = null;
      base.Dispose(disposing);
    }
  }
}
