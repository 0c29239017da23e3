/*
 * Exception that carries a numeric Error code alongside the message. Four codes are defined as
 * constants, plus two aliases equal to the first two. Constructors that take no code set
 * UNKNOWN_ERROR, and the one taking a code and a message keeps no inner exception.
 */
using System;

namespace TallaTec.Clouds
{
    public class SyncException : Exception
    {
        public const int UNKNOWN_ERROR = 1;
        public const int AUTHENTICATION_ERROR = 2;
        public const int PASSWORDS_MISMATCH_ERROR = 3;
        public const int DATABASE_NOT_FOUND_ERROR = 4;

        // The drivers' names for the errors above.
        public const int NO_INTERNET = UNKNOWN_ERROR;
        public const int WRONG_CREDENTIALS = AUTHENTICATION_ERROR;
        
        /// <summary>
        /// Error can only be set by the constructors, so it never changes after the exception is
        /// created.
        /// </summary>
        public int Error { get; private set; }

        public SyncException(Exception innerException = null) : base("", innerException)
        {
            Error = UNKNOWN_ERROR;
        }

        public SyncException(string message, Exception innerException = null) : base(message, innerException)
        {
            Error = UNKNOWN_ERROR;
        }

        public SyncException(int error, Exception innerException = null) : base("", innerException)
        {
            Error = error;
        }

        public SyncException(int error, string message) : base(message)
        {
            Error = error;
        }
    }
}
