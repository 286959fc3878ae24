/*
 * An exception that carries a numeric error code along with its message. The constructors that
 * take an int, ExceptionType or LicensingErrorCode store that value and log the message. The
 * message-only and inner-exception constructors store ServerSideReservedErrorCode instead. Reading
 * ErrorCode returns the stored code and logs a warning when it equals that reserved value.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using LannoNex.Diagnostics;

namespace Valnenix.CLM.CLS.Exceptions
{
    public class LicensingException : Exception
    {
        /// <summary>
        /// Error kinds of the licence-key and no-licence providers; the value is the error code.
        /// </summary>
        public enum ExceptionType
        {
            /// <summary>
            /// Values 1, 2 and 3, stored unchanged as the error code by the int constructor.
            /// </summary>
            UnknownError = 1,
            Invalid,
            UnsupportedProduct,
        }

        int errorCode;
        /// <summary>
        /// Sentinel code, int.MaxValue by default, stored by the message-only constructors. Because
        /// it is a public instance field, changing it later only changes what the ErrorCode getter
        /// compares against, not codes already stored.
        /// </summary>
        public int ServerSideReservedErrorCode = int.MaxValue;

        public LicensingException(int errorCode, string message)
            : base(message)
        {
            this.errorCode = errorCode;
            Logger.Write("Exception:" + message);
        }

        public LicensingException(ExceptionType exceptionType, string message)
            : this((int)exceptionType, message) { }

        public LicensingException(LicensingErrorCode errorCode, string message)
            : this((int)errorCode, message) { }

        public LicensingException(string message)
            : base(message)
        {
            errorCode = ServerSideReservedErrorCode;
        }

        public LicensingException(string message, Exception inner)
            : base(message, inner)
        {
            errorCode = ServerSideReservedErrorCode;
        }

        /// <summary>
        /// This constructor and the serialization constructor leave errorCode at 0 and log nothing.
        /// </summary>
        public LicensingException()
            : base() { }

        protected LicensingException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext) { }

        public int ErrorCode
        {
            get
            {
                if (ServerSideReservedErrorCode == errorCode)
                {
                    Logger.Write("Return of ServerSideReservedErrorCode detected.", TraceLevel.Warning);
                }
                return errorCode;
            }
        }
    }

    /// <summary>
    /// Error kinds of the licence-file provider; the value is the error code.
    /// </summary>
    public enum LicensingErrorCode
    {
        /// <summary>
        /// Starts at 101 (then 102, 103), so these codes stay apart from ExceptionType's 1 to 3.
        /// </summary>
        Unknown = 101,
        MissingLicense,
        BadLicense,
    }
}
