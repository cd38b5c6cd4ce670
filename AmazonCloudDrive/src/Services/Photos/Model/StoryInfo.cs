/*
 * StoryInfo is an immutable view of a story with a guaranteed subtitle and a newest-first
 * comparer. StoryResponse holds a story's raw JSON fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.Photos.Model
{
    public sealed class StoryInfo
    {
        /// <summary>
        /// Name, id and thumbnailPath must be non-null. Month is checked only indirectly: when
        /// subtitle is null, GetAbbreviatedMonthName rejects values outside 1 to 13.
        /// </summary>
        public StoryInfo(int month, int year, string name, string id, string thumbnailPath, DateTimeOffset activationDate, [CanBeNull]string subtitle)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }
            if (thumbnailPath == null)
            {
                throw new ArgumentNullException(nameof(thumbnailPath));
            }

            Month = month;
            Year = year;
            Name = name;
            Id = id;
            ThumbnailPath = thumbnailPath;
            ActivationDate = activationDate;
            // A null subtitle is replaced by the current culture's abbreviated month name and the
            // year, upper-cased. For month 3 in an English culture this gives "MAR " followed by
            // the year.
            Subtitle = subtitle ?? $"{CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(month)} {year}".ToUpperInvariant(); 
        }

        public DateTimeOffset ActivationDate { get; }
        public int Month { get; }
        public int Year { get; }
        public string Name { get; }
        public string Id { get; }
        public string ThumbnailPath { get; }
        public string Subtitle { get; }

        /// <summary>
        /// Negating DateTimeOffset.Compare reverses the order, so a later ActivationDate sorts
        /// before an earlier one.
        /// </summary>
        public static IComparer<StoryInfo> DefaultComparer { get; } = new ExpressionComparer<StoryInfo>((a, b) => 
            DateTimeOffset.Compare(a.ActivationDate, b.ActivationDate) * -1);
    }
    
    [ExcludeFromCodeCoverage]
    public sealed class StoryResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("ownerId")]
        public string OwnerId { get; set; }

        [JsonProperty("coverPhoto")]
        public string CoverPhoto { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [CanBeNull]
        [JsonProperty("subtitle")]
        public string Subtitle { get; set; }

        /// <summary>
        /// These dates are not nullable: when absent they stay at default(DateTimeOffset).
        /// </summary>
        [JsonProperty("endDate")]
        public DateTimeOffset EndDate { get; set; }

        [JsonProperty("activationDate")]
        public DateTimeOffset ActivationDate { get; set; }
    }
}
