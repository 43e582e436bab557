using SQLite;

namespace BriveRa.Data
{
    /// <summary>
    /// The platform's SQLite database.
    /// </summary>
    public interface ISqlite
    {
        SQLiteAsyncConnection Connection { get; }
    }
}
