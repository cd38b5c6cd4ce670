/*
 * Event carrying an album node id and its covers, both checked for null at construction and
 * read-only afterwards. Two constructors fill the same Covers array: one takes an array as given,
 * the other wraps a single cover into an array, so consumers always see an array.
 */
using System;
using System.Linq;

using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Photos;

using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class AlbumCoversReadyEvent : ICloudDriveEvent
    {
        /// <summary>
        /// Stores the caller's array reference, so later changes to that array show through Covers;
        /// the elements themselves are not checked here.
        /// </summary>
        public AlbumCoversReadyEvent(
            [NotNull] string albumNodeId,
            [NotNull] [ItemNotNull] Cover[] covers)
        {
            AlbumNodeId = albumNodeId ?? throw new ArgumentNullException(nameof(albumNodeId));
            Covers = covers ?? throw new ArgumentNullException(nameof(covers));
        }

        public AlbumCoversReadyEvent(
            [NotNull] string albumNodeId,
            [NotNull] Cover cover)
        {
            if (albumNodeId == null) throw new ArgumentNullException(nameof(albumNodeId));
            if (cover == null) throw new ArgumentNullException(nameof(cover));

            AlbumNodeId = albumNodeId;
            // Builds a one-cover array by passing the cover through FromSingle and ToArray.
            Covers = cover
                .FromSingle()
                .ToArray();
        }

        [NotNull]
        public string AlbumNodeId { get; }

        [NotNull]
        [ItemNotNull]
        public Cover[] Covers { get; }
    }
}
