using System.Linq;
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
        private const string UniqueFailedPrefix = "UNIQUE constraint failed:";

        public UniqueConstraintViolationException(TableMapping.Column column, string message)
            : base(SQLite3.Result.Constraint, message)
        {
            Column = column;
        }

        public TableMapping.Column Column { get; }

        /// <summary>
        /// The unique violation told by a constraint error of SQLite ("UNIQUE constraint failed:
        /// files.local_path"), or null when the error is another constraint or names no column of
        /// the table.
        /// </summary>
        public static UniqueConstraintViolationException FromConstraintError(SQLiteException e, TableMapping mapping)
        {
            if (e is UniqueConstraintViolationException unique)
            {
                return unique;
            }

            if (e?.Message == null || !e.Message.StartsWith(UniqueFailedPrefix))
            {
                return null;
            }

            var columnName = e.Message.Substring(UniqueFailedPrefix.Length).Split(',').First().Trim().Split('.').Last();
            var column = mapping.Columns.FirstOrDefault(c => c.Name == columnName);
            return column == null ? null : new UniqueConstraintViolationException(column, e.Message);
        }
    }
}
