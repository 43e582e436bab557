using BriveRa.Utils;

namespace BriveRa.Models.Validation
{
    public static class Validator
    {
        /// <summary>
        /// The same rule as the new-request form's.
        /// </summary>
        public static bool IsEmailValid(string email) => Tools.IsEmailAddressValid(email);
    }
}
