/*
 * Contract whose only method hands callers a sqlite-net SQLiteConnection.
 */
using SQLite;

namespace ReliefCenetersApp.Interface
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection();
    }
}
