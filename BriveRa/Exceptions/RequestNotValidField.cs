namespace BriveRa.Exceptions
{
    /// <summary>
    /// The part of the report form that failed validation.
    /// </summary>
    public enum RequestNotValidField
    {
        Description,
        PersonalInformations,
        CustomField,
        Photos
    }
}
