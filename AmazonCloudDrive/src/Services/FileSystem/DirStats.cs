/*
 * Accumulates per-folder file totals. DirStats keeps an overall count and byte size plus separate
 * TypeStats for images, videos and everything else, fed one file at a time by AddItem and rolled
 * up from subfolders by AddChild. A folder flagged as an application puts all of its bytes under
 * other. Stats start partial and only become final when Complete is called.
 */
using System;
using Amazon.CloudDrive.Helpers.SupportedContentTypes;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public class DirStats
    {
        /// <summary>
        /// Starts from zero count and size by delegating to the full constructor.
        /// </summary>
        public DirStats(string path, bool isFolderReadable = true, bool isApplication = false): this (0, 0, path, isFolderReadable, isApplication)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
        }

        public DirStats(int count, long size, string folderPath, bool isFolderReadable = true, bool isApplication = false)
        {
            if (folderPath == null) throw new ArgumentNullException(nameof(folderPath));

            Count = count;
            Size = size;
            FolderPath = folderPath;
            ImageStats = new TypeStats();
            VideoStats = new TypeStats();
            OtherStats = new TypeStats();
            IsFolderReadable = isFolderReadable;
            // Every new instance is partial until Complete is called; AddItem and AddChild leave
            // this flag alone.
            IsPartial = true;
            IsApplication = isApplication;
        }

        public int Count { get; private set; }
        public long Size { get; private set; }
        public string FolderPath { get; }
        public TypeStats ImageStats { get; private set; }
        public TypeStats VideoStats { get; private set; }
        public TypeStats OtherStats { get; private set; }
        public bool IsFolderReadable { get; private set; }
        public bool IsPartial { get; private set; }
        public bool IsApplication { get; private set; }

        public void AddItem(long size, string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));

            Count++;
            Size += size;
            // Don't categorize if treating as an application
            if (IsApplication)
            {
                OtherStats.Add(size);
            }
            else
            {
                // The content type comes from the file name alone; any type other than image or
                // video, including one the mapping does not know, counts as other. For example,
                // AddItem(100, name) with an image name on an empty instance gives Count 1, Size
                // 100 and ImageStats 1 : 100.
                var contentType = SupportedMimeMapping.GetContentType(name);
                switch (contentType)
                {
                    case Database.ContentType.Image:
                        ImageStats.Add(size);
                        break;
                    case Database.ContentType.Video:
                        VideoStats.Add(size);
                        break;
                    default:
                        OtherStats.Add(size);
                        break;
                }
            }
        }

        public DirStats AddChild(DirStats child)
        {
            if (child == null) throw new ArgumentNullException(nameof(child));

            Count += child.Count;
            Size += child.Size;

            // An application folder keeps its categories flat: all three of the child's category
            // totals are folded into OtherStats.
            if (IsApplication) // Shouldn't be getting children stats, but just to be safe..
            {
                OtherStats.AddChild(child.ImageStats);
                OtherStats.AddChild(child.VideoStats);
                OtherStats.AddChild(child.OtherStats);
            }
            else
            {
                ImageStats.AddChild(child.ImageStats);
                VideoStats.AddChild(child.VideoStats);
                OtherStats.AddChild(child.OtherStats);
            }

            return this;
        }

        /// <summary>
        /// Only marks the stats final; it does not check that added children were completed.
        /// </summary>
        public DirStats Complete()
        {
            IsPartial = false;
            return this;
        }

        public override string ToString()
        {
            return $"[{FolderPath}]: count [{Count}] size [{Size}] human [{FileSize.ToString(Size)}] " +
                   $"images [{ImageStats}] videos [{VideoStats}] other [{OtherStats}]";
        }
    }

    /// <summary>
    /// Count and total byte size for one category; Add records a single file and AddChild merges
    /// another category's totals, both returning the same instance for chaining.
    /// </summary>
    public class TypeStats
    {
        public TypeStats() { }

        public int Count { get; private set; }
        public long Size { get; private set; }

        public TypeStats Add(long size)
        {
            Count++;
            Size = Size + size;
            return this;
        }

        public TypeStats AddChild(TypeStats child)
        {
            if (child == null) throw new ArgumentNullException(nameof(child));

            Count += child.Count;
            Size += child.Size;

            return this;
        }

        public override string ToString()
        {
            return $"{Count} : {Size}";
        }
    }
}
