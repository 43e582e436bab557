using System;

namespace BriveRa.Models
{
    /// <summary>
    /// What a service asks of the reporter. The bits are those of GeoreportServiceOption, so the
    /// two convert by casting; the app's own spellings share the values.
    /// </summary>
    [Flags]
    public enum Open311ServiceOption
    {
        RequiresAccount = 0x1,
        RequiresPhoneNumber = 0x2,
        RequiresName = 0x8,
        RequiresAttachment = 0x10,
        RequiresEmail = 0x20,
        Phone = RequiresPhoneNumber,
        LastName = RequiresName,
        Media = RequiresAttachment,
        Email = RequiresEmail
    }
}
