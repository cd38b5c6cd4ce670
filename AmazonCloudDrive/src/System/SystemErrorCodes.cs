namespace System
{
    /// <summary>
    /// The system error codes an IOException carries in the low word of its HResult (the Win32
    /// codes .NET maps the OS errors to), for telling IO failures apart.
    /// </summary>
    public static class SystemErrorCodes
    {
        public const int ERROR_FILE_NOT_FOUND = 2;
        public const int ERROR_PATH_NOT_FOUND = 3;
        public const int ERROR_ACCESS_DENIED = 5;
        public const int ERROR_INVALID_HANDLE = 6;
        public const int ERROR_WRITE_PROTECT = 19;
        public const int ERROR_NOT_READY = 21;
        public const int ERROR_SEEK = 25;
        public const int ERROR_SHARING_VIOLATION = 32;
        public const int ERROR_LOCK_VIOLATION = 33;
        public const int ERROR_HANDLE_DISK_FULL = 39;
        public const int ERROR_BAD_NETPATH = 53;
        public const int ERROR_ADAP_HDW_ERR = 57;
        public const int ERROR_NETNAME_DELETED = 64;
        public const int ERROR_BAD_NET_NAME = 67;
        public const int ERROR_DISK_FULL = 112;
        public const int ERROR_INVALID_LEVEL = 124;
        public const int ERROR_FILENAME_EXCED_RANGE = 206;
        public const int ERROR_BAD_FILE_TYPE = 222;
        public const int ERROR_LOGON_FAILURE = 1326;
        public const int ERROR_CANT_ACCESS_FILE = 1920;

        public static int GetSystemErrorCodeFromException(Exception e)
        {
            if (e == null) throw new ArgumentNullException(nameof(e));

            return e.HResult & 0xFFFF;
        }
    }
}
