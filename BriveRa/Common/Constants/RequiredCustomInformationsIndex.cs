namespace BriveRa.Common.Constants
{
    /// <summary>
    /// Position of a contact field in the form (first name 0, last name 1).
    /// </summary>
    public enum RequiredCustomInformationsIndex
    {
        Email = 2,
        Phone = 3
    }
}
