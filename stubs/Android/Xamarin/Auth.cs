// Stand-in for Xamarin.Auth (not served here): the account the app stores.
namespace Xamarin.Auth
{
    using System.Collections.Generic;

    public class Account
    {
        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }
}
