using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using Valnenix.Diagnostics;

namespace Valnenix.CLM.CLS.Exceptions
{
    /// <summary>
    /// Carries an error code. int.MaxValue is reserved, and the constructors without a code assign
    /// it.
    /// </summary>
    public class LicensingException : Exception
    {
        int errorCode;
        public int ServerSideReservedErrorCode = int.MaxValue;

        public LicensingException(int errorCode, string message)
            : base(message)
        {
            this.errorCode = errorCode;
            Logger.Write("Exception:" + message);
        }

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
        /// This constructor and the serialization one leave errorCode at 0.
        /// </summary>
        public LicensingException()
            : base() { }

        protected LicensingException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext) { }

        public int ErrorCode
        {
            get
            {
                // A warning is logged whenever the reserved value is read.
                if (ServerSideReservedErrorCode == errorCode)
                {
                    Logger.Write("Return of ServerSideReservedErrorCode detected.", TraceLevel.Warning);
                }
                return errorCode;
            }
        }
    }
}
