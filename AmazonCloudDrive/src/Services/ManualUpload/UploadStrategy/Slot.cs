/*
 * Represents one held upload slot of some kind for a record; disposing it hands the slot back to
 * the context it was given, so a using block releases it on exit.
 */
using System;

namespace Amazon.CloudDrive.Services.ManualUpload.UploadStrategy
{
    #region Using...

    using Amazon.CloudDrive.Database.ManualUpload;

    #endregion

    public class Slot : IDisposable
    {
        #region Fields

        private readonly ISlotContext _context;

        #endregion

        #region Constructors

        #region Public



        /// <summary>
        /// All three arguments are required; the kind is an untyped Enum, so a value from any enum
        /// can serve as the slot type.
        /// </summary>
        public Slot(ISlotContext context, Enum type, UploadRecord record)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (type is null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (record is null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            _context = context;
            Type = type;
            Record = record;
        }

        #endregion

        #endregion

        #region IDisposable



        /// <summary>
        /// Calls ReleaseSlot on every call to Dispose.
        /// </summary>
        public void Dispose() { _context.ReleaseSlot(this); }

        #endregion

        #region Methods

        #region Public



        public override string ToString()
        {
            // The record part of this text comes from the record's own ToString.
            return $"[SlotType : {Type} | UploadRecord : {Record}]";
        }

        #endregion

        #endregion

        #region Properties

        #region Public

        public Enum Type { get; }
        public UploadRecord Record { get; }

        #endregion

        #endregion
    }
}
