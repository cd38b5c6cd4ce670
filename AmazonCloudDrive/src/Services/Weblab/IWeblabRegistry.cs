/*
 * Exposes the active weblab names as an enumerable sequence.
 */
namespace Amazon.CloudDrive.Services.Weblab
{
    using System.Collections.Generic;

    public interface IWeblabRegistry
    {
        IEnumerable<string> ActiveWeblabNames { get; }
    }
}
