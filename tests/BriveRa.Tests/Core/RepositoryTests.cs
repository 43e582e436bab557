/*
 * Checks the sqlite-net backed RequestRepository and PhotoRepository on a real database file.
 * xUnit builds a new class instance for each test, so each test gets its own temporary file, which
 * Dispose closes and deletes. Each test creates its table first, then saves, queries, updates and
 * clears rows.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BriveRa.Data;
using BriveRa.Data.Repository;
using BriveRa.Models.Orm;
using Ralvaza.Open311.Models.Georeport;
using SQLite;
using Xunit;

namespace BriveRa.Tests.Core
{
    /// <summary>
    /// Disposed by xUnit after each test, which is what removes that test's database file.
    /// </summary>
    public class RepositoryTests : IDisposable
    {
        private class FileSqlite : ISqlite
        {
            public SQLiteAsyncConnection Connection { get; set; }
        }

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so the name is unique per instance.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), $"briveRa-{Guid.NewGuid():N}.db3");
        private readonly FileSqlite _sqlite;

        public RepositoryTests()
        {
            // The true argument is sqlite-net's storeDateTimeAsTicks flag, so DateTime values are
            // stored as ticks.
            _sqlite = new FileSqlite { Connection = new SQLiteAsyncConnection(_path, true) };
        }

        public void Dispose()
        {
            // Dispose is synchronous, so the asynchronous close is waited on before the file is
            // deleted.
            _sqlite.Connection.CloseAsync().Wait();
            File.Delete(_path);
        }

        [Fact]
        public async Task RequestRepository_StoresFindsUpdatesAndClears()
        {
            var repository = new RequestRepository(_sqlite);
            await repository.CreateTableAsync();
            // A freshly created, empty table gives null rather than throwing.
            Assert.Null(await repository.FirstOrDefaultAsync());

            var first = new GeoreportRequest { ServiceRequestId = "1", Tenant = "brive", Status = GeoreportRequestStatusDTO.Pending, DetailedStatus = GeoreportRequestStatusDetailedDTO.open, UpdatedDatetime = new DateTime(2024, 5, 1, 8, 30, 0) };
            var second = new GeoreportRequest { ServiceRequestId = "2", Tenant = "tulle", Status = GeoreportRequestStatusDTO.Closed, Followed = true };
            await repository.SaveItemAsync(first, true);
            await repository.SaveItemsAsync(new[] { second }, true);
            // Saving assigns each row a non-zero Id and writes it back to the object, and the two
            // saves get different ids.
            Assert.NotEqual(0, first.Id);
            Assert.NotEqual(first.Id, second.Id);

            var found = await repository.FindBy(r => r.ServiceRequestId == "1");
            // The saved detailed status `open` reads back as Validated, and the date reads back
            // exactly. Followed, which was never set, stays null.
            Assert.Equal((first.Id, "brive", GeoreportRequestStatusDTO.Pending, GeoreportRequestStatusDetailedDTO.Validated, new DateTime(2024, 5, 1, 8, 30, 0), (bool?)null),
                (found.Id, found.Tenant, found.Status, found.DetailedStatus, found.UpdatedDatetime, found.Followed));
            Assert.Null(await repository.FindBy(r => r.ServiceRequestId == "3"));
            Assert.Equal("1", (await repository.FirstOrDefaultAsync()).ServiceRequestId);

            found.Followed = false;
            // The single-item update is saved before the list update is tried.
            await repository.Update(found);
            Assert.False((await repository.FindBy(r => r.ServiceRequestId == "1")).Followed);
            second.DetailedStatus = GeoreportRequestStatusDetailedDTO.WorkPerformed;
            first.Description = "merged";
            // Updates both rows in one call. The second row's Description was never set, so it
            // reads back as null below.
            await repository.Update(new[] { first, second }.ToList());
            var all = (await repository.FindAll()).OrderBy(r => r.Id).ToList();
            Assert.Equal(new[] { "merged", null }, all.Select(r => r.Description));
            Assert.Equal(GeoreportRequestStatusDetailedDTO.WorkPerformed, all[1].DetailedStatus);

            // Clear removes every row, so FindAll then returns an empty list.
            await repository.Clear();
            Assert.Empty(await repository.FindAll());
        }

        [Fact]
        public async Task PhotoRepository_FindsPhotosOfARequest()
        {
            var repository = new PhotoRepository(_sqlite);
            await repository.CreateTableAsync();

            // The first photo gets Order 1 and the second none. Save order therefore differs from
            // the order the next query expects.
            await repository.SaveItemsAsync(new[] { new Photo { Path = "/a.jpg", RequestId = "1", Order = 1 }, new Photo { Path = "/b.jpg", RequestId = "2" } }, true);
            await repository.SaveItemAsync(new Photo { Path = "/map.jpg", RequestId = "1" }, true);

            var photos = await repository.FindByAsync(p => p.RequestId == "1");
            // "/map.jpg" was saved without an Order, so it sorts ahead of "/a.jpg" with Order 1.
            // Only the two photos for request "1" come back; the total across requests is three.
            Assert.Equal(new[] { "/map.jpg", "/a.jpg" }, photos.OrderBy(p => p.Order).Select(p => p.Path));
            Assert.Equal(3, (await repository.FindAll()).Count);

            await repository.Clear();
            Assert.Empty(await repository.FindAll());
        }
    }
}
