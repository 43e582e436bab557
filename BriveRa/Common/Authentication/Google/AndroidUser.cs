namespace BriveRa.Common.Authentication.Google
{
    /// <summary>
    /// The Google account signed in on the device.
    /// </summary>
    public class AndroidUser
    {
        public string Id { get; set; }

        public string IdToken { get; set; }

        public string DisplayName { get; set; }

        public string GivenName { get; set; }

        public string FamilyName { get; set; }

        public string Email { get; set; }

        public string PhotoUrl { get; set; }
    }
}
