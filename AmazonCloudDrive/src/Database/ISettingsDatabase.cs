/*
 * Stores named settings at SettingsPath. Load reports changes through an out flag, Flush writes
 * them out, and the generic Get and Set read and write values, with a fallback default on Get.
 */
using JetBrains.Annotations;
using Amazon.CloudDrive.Services.CloudDrive.Model;
namespace Amazon.CloudDrive.Database;

public interface ISettingsDatabase
{
    public string SettingsPath { get; }

    public bool Load( out bool changed );

    public bool Flush( Newtonsoft.Json.Linq.JObject? settings = null );

    [CanBeNull]
    public T Get<T>( string name, [CanBeNull] T defaultValue = default );

    public bool Set<T>( string name, [CanBeNull] T value );
}
