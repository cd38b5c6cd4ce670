using JetBrains.Annotations;


namespace Amazon.CloudDrive.Services.FileSystem;


/// <summary>
/// Event data for a drive change; a null OldDetails marks an arrival, a null NewDetails a removal,
/// both keyed by Path.
/// </summary>
public struct ObservableHardwareChangeWatcherArgs
{
	/// <summary>
	/// The new <see cref="DriveDetails"/> available at the <see cref="Path"/>, or null if a volume has been removed.
	/// </summary>
	[CanBeNull]
	public DriveDetails? NewDetails { get; set; }

	/// <summary>
	/// The old <see cref="DriveDetails"/> available at the <see cref="Path"/>, or null if a volume either has not yet been seen or is new.
	/// </summary>
	[CanBeNull]
	public DriveDetails? OldDetails { get; set; }

	/// <summary>
	/// This property represents the path to the drive, volume, and so that it can be interpreted by <see cref="System.IO.DriveInfo"/> and/or <see cref="System.IO.FileInfo"/>.
	/// </summary>
	[CanBeNull]
	public string? Path { get; set; }
}
