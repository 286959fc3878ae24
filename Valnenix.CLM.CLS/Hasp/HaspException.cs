using Aladdin.HASP;
using System;
using System.Runtime.Serialization;

namespace Valnenix.CLM.CLS.Hasp
{
    /// <summary>
    /// Represents errors that occur while communicating with the hasp wrapper.
    /// </summary>
    public class HaspException : Exception
    {
        /// <summary>
        /// Only set by the HaspStatus constructor. The other constructors leave it at the enum's
        /// default value, and that constructor sets no message.
        /// </summary>
        private HaspStatus status;

        /// <summary>
        /// Initializes a new instance of the <see cref="HaspException"/> class.
        /// </summary>
        public HaspException(HaspStatus status)
        {
            this.status = status;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="HaspException"/> class.
        /// </summary>
        public HaspException()
            : base()
        {
        }

        internal HaspException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HaspException"/> class.
        /// </summary>
        public HaspException(String message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HaspException"/> class.
        /// </summary>
        protected HaspException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }

        /// <summary>
        /// Carries the dongle status, for example InvalidFormat from HaspData or FeatureNotFound
        /// from HaspHeader.
        /// </summary>
        public HaspStatus Status
        {
            get { return status; }
        }
    } // of class
}
