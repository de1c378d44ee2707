using System;

namespace com.lordevan.Rows
{
    /// <summary>
    /// The user is signed in but may not do what was asked.
    /// </summary>
    public class InvalidPermissionException : Exception
    {
        public InvalidPermissionException(string message) : base(message)
        {
        }
    }
}
