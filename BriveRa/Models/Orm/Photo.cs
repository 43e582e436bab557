using SQLite;

namespace BriveRa.Models.Orm
{
    /// <summary>
    /// Stored in the SQLite table "Photos". Order gives each photo's position within its request.
    /// </summary>
    [Table("Photos")]
    public class Photo
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Gets the local path to the photo.
        /// </summary>
        /// <value>The path.</value>
        [MaxLength(255)]
        public string Path { get; set; }

        [MaxLength(250)]
        public string RequestId { get; set; }

        public int Order { get; set; }
    }
}
