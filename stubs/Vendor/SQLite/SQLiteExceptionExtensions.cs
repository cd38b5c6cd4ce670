// Stand-in for SQLiteException.ExtendedResult of the sqlite-net fork the app was built with (sqlite-net-pcl keeps only the primary result code).
using System;

namespace SQLite
{
    public static class SQLiteExceptionExtensions
    {
        extension(SQLiteException exception)
        {
            /// <summary>The result code of the failure (the primary code: its low byte).</summary>
            public SQLite3.ExtendedResult ExtendedResult => (SQLite3.ExtendedResult)(int)exception.Result;
        }
    }
}
