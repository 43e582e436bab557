namespace BriveRa.Authentication.Apple
{
    /// <summary>
    /// An account signed in with Apple.
    /// </summary>
    public class AppleUser
    {
        public string Email { get; set; }
    }
}
