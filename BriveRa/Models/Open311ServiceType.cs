namespace BriveRa.Models
{
    /// <summary>
    /// Same values as GeoreportServiceType, so the two convert by casting.
    /// </summary>
    public enum Open311ServiceType
    {
        Realtime,
        Blackbox
    }
}
