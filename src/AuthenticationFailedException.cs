using System;

namespace com.lordevan.Rows
{
    /// <summary>
    /// The user is not signed in.
    /// </summary>
    public class AuthenticationFailedException : Exception
    {
        public AuthenticationFailedException(string message) : base(message)
        {
        }
    }
}
