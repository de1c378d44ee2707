using System;

namespace com.lordevan.Rows
{
    /// <summary>
    /// An error of the Rows service that the caller is meant to see.
    /// </summary>
    public class SyradexException : Exception
    {
        public SyradexException(string message) : base(message)
        {
        }

        public SyradexException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
