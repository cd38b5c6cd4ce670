/*
 * Holds a benefit name string together with the time that benefit expires.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class Benefit
    {
        public DateTimeOffset expiration { get; set; }

        public string benefit { get; set; }
    }
}
