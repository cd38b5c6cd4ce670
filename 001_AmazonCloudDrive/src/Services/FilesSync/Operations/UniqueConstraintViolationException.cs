using SQLite;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// A write refused by SQLite because it would repeat the value of a unique column (local path,
    /// node id or uuid of the files table); Column names that column so the records holding the
    /// value can be found.
    /// </summary>
    public class UniqueConstraintViolationException : SQLiteException
    {
        public UniqueConstraintViolationException(TableMapping.Column column, string message)
            : base(SQLite3.Result.Constraint, message)
        {
            Column = column;
        }

        public TableMapping.Column Column { get; }
    }
}
