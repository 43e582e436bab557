/*
 * Opens an asynchronous SQLite connection to a database file in the application's files directory
 * and exposes it through Connection.
 */
using SQLite;
using System;
using System.IO;
using BriveRa.Data;

namespace BriveRa.Droid.Data
{
    internal class SqliteAndroid : ISqlite
    {
        SQLiteAsyncConnection _connection;
        public SQLiteAsyncConnection Connection
        {
            get { return _connection; }
        }

        public SqliteAndroid(string databaseName)
        {
            // get database pathbase
            string pathbase = MainApplication.Current.FilesDir.Path;
            // build full path of database
            var path = Path.Combine(pathbase, databaseName);
            try
            {
                // The true argument makes sqlite-net store DateTime values as ticks; the catch
                // rethrows, so open failures reach the caller.
                _connection = new SQLiteAsyncConnection(path, true);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
