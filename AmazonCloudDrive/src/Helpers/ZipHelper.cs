using System;
using System.IO;
using System.IO.Compression;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Unpacks a zip file (the downloaded installer) into a folder, replacing what is there.
    /// </summary>
    public class ZipHelper : IZipFile
    {
        public bool Extract(string zipFullPath, string destinationFolder)
        {
            try
            {
                Directory.CreateDirectory(destinationFolder);
                ZipFile.ExtractToDirectory(zipFullPath, destinationFolder, true);
                return true;
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, "Failed to unzip {ZipPath}", zipFullPath);
                return false;
            }
        }
    }
}
