/*
 * Bytes per size unit, each 1024 times the one before; TeraBytes needs long.
 */
namespace Amazon.CloudDrive
{
    public enum FileSizeUnit : long
    {
        Bytes     = 1,
        KiloBytes = 1024,
        MegaBytes = 1048576,
        GigaBytes = 1073741824,
        TeraBytes = 1099511627776,
    }
}
