using System;
using System.Collections.Concurrent;
using System.IO;
using Amazon.CloudDrive.Diagnostics.Logging;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Exceptions;
using Amazon.CloudDrive.Services.CloudDrive.Response;
using Amazon.CloudDrive.Infrastructure.Environment;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Newtonsoft.Json.Linq;
using JetBrains.Annotations;
using Path = System.IO.Path;

namespace Amazon.CloudDrive.Services.Photos
{
    /// <summary>
    /// Position of one image within an album cover layout.
    /// </summary>
    public enum CoverType
    {
        /// <summary>
        /// A single image fills the whole cover.
        /// </summary>
        Single,
        Left,
        Right,
        TopRight,
        BottomRight
    }
}
