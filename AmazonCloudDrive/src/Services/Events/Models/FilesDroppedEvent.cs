/*
 * Event recording a count of dropped items and an option tag; the tag must be non-null, while the
 * count is stored unchecked.
 */
using System;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class FilesDroppedEvent : ICloudDriveEvent
    {
        public int Count { get; }
        public string OptionTag { get; }

        public FilesDroppedEvent(int count, string optionTag)
        {
            if (optionTag == null) throw new ArgumentNullException(nameof(optionTag));

            Count = count;
            OptionTag = optionTag;
        }
    }
}
