/*
 * Holds the result of an InetUser request. NO_ERROR is the enum's first value, so an unset
 * errorCode reads as success.
 */
using System;

namespace com.lordevan.Rows
{
    public enum InetUserErrorCodes
    {
        NO_ERROR,
        GENERIC_ERROR,
        USER_ID_NULL,
        CUSTOMER_ID_NULL,
        PASSWORD_EMPTY,
        USER_ALREADY_EXISTS,
        BAD_CUSTOMER_ID
    }

    public class InetUserResponse
    {
        public string userName;
        public DateTime requestTime;
        public InetUserErrorCodes errorCode;
    }
}
