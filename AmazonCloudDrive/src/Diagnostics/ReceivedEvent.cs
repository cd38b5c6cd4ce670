/*
 * Snapshot of one cloud-drive or transfer event for the diagnostics table: the event's runtime
 * type name, its ToString text and the time it was wrapped. Each property is exported to
 * Objective-C under its own name and raises key-value change notifications when set, so bound
 * table columns update.
 */
using Amazon.CloudDrive.Services.Events;
using Foundation;

namespace Amazon.CloudDrive.Diagnostics
{
  public class ReceivedEvent : NSObject
  {
    private string _name;
    private string _value;
    private NSDate _timestamp;

    public ReceivedEvent([JetBrains.Annotations.NotNull] ICloudDriveEvent e)
      : base()
    {
      // The timestamp marks when the event was wrapped, which for buffered events can be up to a
      // second after it arrived.
      this.Timestamp = NSDate.Now;
      this.Name = e.GetType().Name;
      this.Value = e.ToString();
    }

    public ReceivedEvent([JetBrains.Annotations.NotNull] ITransferEvent e)
      : base()
    {
      this.Timestamp = NSDate.Now;
      this.Name = e.GetType().Name;
      this.Value = e.ToString();
    }

    [Export("Name")]
    public string Name
    {
      get
      {
        return this._name;
      }
      set
      {
        this.WillChangeValue("Name");
        this._name = value;
        this.DidChangeValue("Name");
      }
    }

    [Export("Value")]
    public string Value
    {
      get
      {
        return this._value;
      }
      set
      {
        this.WillChangeValue("Value");
        this._value = value;
        this.DidChangeValue("Value");
      }
    }

    [Export("Timestamp")]
    public NSDate Timestamp
    {
      get
      {
        return this._timestamp;
      }
      set
      {
        this.WillChangeValue("Timestamp");
        this._timestamp = value;
        this.DidChangeValue("Timestamp");
      }
    }
  }
}
