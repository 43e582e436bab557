namespace BriveRa.Utils
{
    /// <summary>
    /// A colour of the app's palette (ConstColors); no value is chosen anywhere yet.
    /// </summary>
    public enum ColorChoice
    {
    }
}
