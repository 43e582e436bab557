using BriveRa.Models.Orm;

namespace BriveRa.Data.Repository
{
    /// <summary>
    /// The local photos of the stored reports (table "Photos").
    /// </summary>
    public class PhotoRepository : Repository<Photo>
    {
        public PhotoRepository(ISqlite sqlite)
            : base(sqlite)
        {
        }
    }
}
