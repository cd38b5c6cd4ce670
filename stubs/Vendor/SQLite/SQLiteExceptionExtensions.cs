// Stand-in for the sqlite-net fork's SQLiteException.ExtendedResult, which sqlite-net-pcl lacks: the result code it carries.
namespace SQLite
{
    public static class SQLiteExceptionExtensions
    {
        extension(SQLiteException exception)
        {
            public SQLite3.ExtendedResult ExtendedResult => (SQLite3.ExtendedResult)(int)exception.Result;
        }
    }
}
