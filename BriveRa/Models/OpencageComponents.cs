namespace BriveRa.Models
{
    /// <summary>
    /// The address parts of an OpenCage result; nothing reads them yet.
    /// </summary>
    public class OpencageComponents
    {
    }
}
