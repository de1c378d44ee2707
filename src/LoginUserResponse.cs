/*
 * Holds the result of a login request. NO_ERROR comes first, so an errorCode left unset reads as
 * NO_ERROR.
 */
using System;

namespace com.lordevan.Rows
{
    public enum LoginUserErrorCodes
    {
        NO_ERROR,
        GENERIC_ERROR,
        INCORRECT_USER
    }

    public class LoginUserResponse
    {
        public string userName;
        public string authToken;
        public DateTime requestTime;
        public LoginUserErrorCodes errorCode;
    }
}
