using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Helpers
{
	/// <summary>
	/// The user's standard folders (Desktop, Documents, Pictures, ...) by FolderType.
	/// </summary>
	public interface IFolderManager
	{
		string GetFolderPath(FolderType folderType);

		string GetFolderName(FolderType folderType);

		FolderType GetFolderType(string path);

		bool IsFolderAvailable(FolderType folderType);

		/// <summary>
		/// The folder's icon (an NSImage on the Mac).
		/// </summary>
		object GetIcon(FolderType folderType);

		Task<long> CalculateFileCount(FolderType folderType, CancellationToken cancellationToken);
	}
}
