/*
 * Answer to a password request; an unset errorCode is NO_ERROR, the enum's zero value.
 */
using System;

namespace com.lordevan.Rows
{
    public enum PasswordErrorCodes
    {
        NO_ERROR,
        GENERIC_ERROR,
        INVALID_USER,
        INVALID_PASSWORD
    }

    public class PasswordResponse
    {
        public DateTime requestTime;
        public PasswordErrorCodes errorCode;
        public string authToken;
    }
}
