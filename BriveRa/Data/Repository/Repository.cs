using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;

namespace BriveRa.Data.Repository
{
    /// <summary>
    /// Rows of one table, through the platform's SQLite connection.
    /// </summary>
    public abstract class Repository<T>
        where T : new()
    {
        protected readonly SQLiteAsyncConnection Connection;

        protected Repository(ISqlite sqlite)
        {
            Connection = sqlite.Connection;
        }

        public Task CreateTableAsync()
        {
            return Connection.CreateTableAsync<T>();
        }

        public Task<List<T>> FindAll()
        {
            return Connection.Table<T>().ToListAsync();
        }

        /// <summary>
        /// The first row that matches, or null.
        /// </summary>
        public Task<T> FindBy(Expression<Func<T, bool>> predicate)
        {
            return Connection.Table<T>().Where(predicate).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Every row that matches.
        /// </summary>
        public async Task<IEnumerable<T>> FindByAsync(Expression<Func<T, bool>> predicate)
        {
            return await Connection.Table<T>().Where(predicate).ToListAsync().ConfigureAwait(false);
        }

        public Task<T> FirstOrDefaultAsync()
        {
            return Connection.Table<T>().FirstOrDefaultAsync();
        }

        public Task Update(T item)
        {
            return Connection.UpdateAsync(item);
        }

        public Task Update(IEnumerable<T> items)
        {
            return Connection.UpdateAllAsync(items);
        }

        /// <summary>
        /// Inserts a new row (the key is set on the item), or updates a stored one.
        /// </summary>
        public Task SaveItemAsync(T item, bool isNew)
        {
            return isNew ? Connection.InsertAsync(item) : Connection.UpdateAsync(item);
        }

        public Task SaveItemsAsync(IEnumerable<T> items, bool isNew)
        {
            return isNew ? Connection.InsertAllAsync(items) : Connection.UpdateAllAsync(items);
        }

        /// <summary>
        /// Deletes every row.
        /// </summary>
        public Task Clear()
        {
            return Connection.DeleteAllAsync<T>();
        }
    }
}
