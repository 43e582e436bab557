namespace BriveRa.Models
{
    /// <summary>
    /// Data type of a service attribute. DateTime and List are the app's spellings; the form
    /// shows single- and multi-value lists alike, so both are List.
    /// </summary>
    public enum Open311ServiceAttributeType
    {
        String,
        Number,
        Datetime,
        Text,
        Singlevaluelist,
        Multivaluelist = Singlevaluelist,
        DateTime = Datetime,
        List = Singlevaluelist
    }
}
