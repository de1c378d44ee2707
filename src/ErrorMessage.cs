/*
 * Holds an error text that can chain to an inner error.
 */
using System;

namespace com.lordevan.Rows
{
    public class ErrorMessage
    {
        public ErrorMessage()
        {
        }

        public ErrorMessage(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public ErrorMessage InnerError { get; set; }

        public override string ToString()
        {
            // The inner error's own ToString recurses, so the whole chain prints one message per
            // line, outermost first.
            return (InnerError == null) ? Message : Message + Environment.NewLine + InnerError;
        }
    }
}
