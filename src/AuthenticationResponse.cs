/*
 * Holds the result of a sign-in: the Authenticated flag plus the account's id, tracking URL, email
 * and hashedToken.
 */
namespace com.lordevan.Rows
{
    public class AuthenticationResponse
    {
        public bool Authenticated { get; set; }

        public int SyradexId { get; set; }

        public string TrackingUrl { get; set; }

        public string EmailAddress { get; set; }

        public string hashedToken { get; set; }
    }
}
