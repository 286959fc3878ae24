using System;
using System.Diagnostics;
using System.Globalization;
using LannoNex.AdminServer.Common.Tokeniser;
using LannoNex.General;

namespace LannoNex.PCAS.ServerInterface
{
    ///<summary>
    /// Class used for clients to determine whether a requested 
    /// operation was successful or not.
    ///</summary>
    public class Result : MarshalByRefObject, IResult
    {
        /// <summary>
        /// A success result: zero codes and an empty message.
        /// </summary>
        public Result()
        {
            myEventNumber = 0;
            myErrorCode = 0;
            myErrorMessage = "";
        }

        ///<summary>
        /// The constructor intialises Error Message to the string value provided. 
        /// Useful for errors produced by 3rd party libs.
        ///</summary>
        ///<param name="errorMessage"></param>
        public Result(string errorMessage)
        {
            // This path leaves the error code at 0. Any non-empty message still makes the result a
            // failure.
            using (var diag = new Diag("Result() error construction")) {
                diag.Wl(errorMessage);
                myErrorMessage = errorMessage;
            }
        }

        ///<summary>
        /// The constructor intialises Error Message to the string value provided. 
        /// Useful for 3rd party libs or indications that are returned to calling program
        /// without necessarily being an error condition (or at least being worth an audit message).
        ///</summary>
        ///<param name="errorMessage"></param>
        ///<param name="writeToEventlog"></param>
        public Result(string errorMessage, bool writeToEventlog)
        {
            // An event log write under a source name that is not registered may need
            // administrative rights, and it can throw.
            if (writeToEventlog && !String.IsNullOrEmpty(errorMessage))
            {
                EventLog.WriteEntry("Error:" + new ApplicationInfo().TitleAndVersion, errorMessage);
            }
            myErrorMessage = errorMessage;
        }

 
        /// <summary>
        /// The constructor sets the event number from the auditing object
        /// and the error code of the failed operation.
        /// </summary>
        /// <param name="eventNumber"></param>
        /// <param name="errorCode"></param>
        public Result(ulong eventNumber, long errorCode)
        {
            myEventNumber = eventNumber;
            myErrorCode = errorCode;
        }

        /// <summary>
        /// Returns the error code held by this result.
        /// </summary>
        /// <returns>error code</returns>
        public long GetErrorCode()
        {
            return myErrorCode;
        }

        /// <summary>
        /// This function converts the error code into a meaningful message.
        /// </summary>
        /// <returns>string either description of error code or Unknown error code plus error code number as a string</returns>
        public string GetErrorDescription()
        {
            // A non-zero code is never mapped to text, so any stored message is hidden behind the
            // number.
            long code = GetErrorCode();
            if (code == 0)
                return myErrorMessage;
            else
                return "Unknown error code:" + myErrorCode.ToString();
        }

        /// <summary>
        /// Retrieves the event number from the auditing library.
        /// This number is very useful for tracking down problems so please include
        /// it in any realistic error reports.
        /// </summary>
        /// <returns>unique event number created by the auditing code</returns>
        public ulong GetEventNumber()
        {
            return myEventNumber;
        }

        public override string ToString()
        {
            // A null message counts as empty here, as in IsSuccessful.
            if (0 == myErrorCode && String.IsNullOrEmpty(myErrorMessage))
                return "OK";
            else
                return string.Format(CultureInfo.InvariantCulture, "Error code: {0}, Message: {1}", myErrorCode, myErrorMessage);
        }

        /// <summary>
        /// When generating a Result object indicating successful completion,
        /// use this readonly property to obtain it.
        /// </summary>
        public static Result OK
        {
            // Returns a new instance on each read, so callers never share one.
            get { return new Result(); }
        }

        /// <summary>
        /// Generic failure result with the standard operation failed message.
        /// </summary>
        [Obsolete("Result objects should always have a specific error message.")]
        public static Result Failure
        {
            get 
            {
                Result result = new Result();
                result.myErrorMessage = Expander.ExpandTokenisedString(TokenisedStrings.ERR_OPERATION_FAILED);
                return result;
            }
        }

        /// <summary>
        /// Test whether the Result object indicates successful completion
        /// of the Operation being reported.
        /// </summary>
        public bool IsSuccessful
        {
            get { return (myErrorCode == 0) && String.IsNullOrEmpty(myErrorMessage); }
        }

        /// <summary>
        /// Test whether the Result object indicates failure of the operation.
        /// </summary>
        public bool Failed
        {
            get { return !IsSuccessful; }
        }

        private long myErrorCode; //!< WinSock or other error code
        private ulong myEventNumber; //!< Auditing() event number for further inquiry.
        private string myErrorMessage; //!< if not empty then error code should be zero.
    }
}
