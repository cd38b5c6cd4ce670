/*
 * Mutable holder for a drive's identifiers, protocol, labels, format and flags (system, external,
 * removable, read-only), with a derived name for display.
 */
namespace Amazon.CloudDrive.Services.FileSystem;


public class DriveDetails
{
	public string?            ExternalDriveIdentifier { get; set; }
	public string?            Volume                  { get; set; }
	public string?            DriveProtocol           { get; set; }
	public string?            FriendlyName            { get; set; }
	public                    bool     IsSystemDrive          { get; set; }
	public                    bool     IsExternal             { get; set; }
	public                    bool     IsRemovable            { get; set; }
	public                    string?  VolumeLabel            { get; set; }
	public                    bool     IsReadOnly             { get; set; }
	public                    string?  DriveFormat            { get; set; }
	/// <summary>
	/// Falls back to VolumeLabel only when FriendlyName is null; an empty FriendlyName is still
	/// returned as it is.
	/// </summary>
	public                    string?  DisplayName            => FriendlyName ?? VolumeLabel;
}
