using BriveRa.Models.Orm;

namespace BriveRa.Data.Repository
{
    /// <summary>
    /// The reports stored on the device (table "Requests").
    /// </summary>
    public class RequestRepository : Repository<GeoreportRequest>
    {
        public RequestRepository(ISqlite sqlite)
            : base(sqlite)
        {
        }
    }
}
