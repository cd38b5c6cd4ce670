/*
 * Wraps one album's metadata for the album picker. The title is split into words once, at
 * construction, for filter matching. The covers start from the metadata and are later replaced
 * through a setter that raises change notifications.
 */
using System;

namespace Amazon.CloudDrive.UI.AlbumPicker
{
    public class AlbumMetadataViewModel : ReactiveLiteObject
    {
        /// <summary>
        /// Defines the _covers
        /// </summary>
        private Services.Photos.Cover[]? _covers;

        public AlbumMetadataViewModel(AlbumMetadata albumMetadata)
        {
            if (albumMetadata == null) throw new ArgumentNullException(nameof(albumMetadata));

            this.AlbumMetadata = albumMetadata;
            _covers = albumMetadata.Covers;

            TitleWords = Helpers.TextProcessing.GetWords(albumMetadata.Title);
        }

        public string?[]? TitleWords { get; private set; }

        public AlbumMetadata? AlbumMetadata { get; private set; }

        public Services.Photos.Cover[]? Covers
        {
            get => _covers;
            // Changing is raised before the store and changed after it, even when the new array is
            // the same as the old one.
            set
            {
                RaisePropertyChanging();
                _covers = value;
                RaisePropertyChanged();
            }
        }
    }
}
