namespace LannoNex.CLM.Core
{
    using LannoNex.General;

    /// <summary>
    /// This is the interface that OEM license checkers must implement. This interface extends the 
    /// Valnenix.CLM.CLS.Interfaces.IOemValidAgentChecker interface
    /// </summary>
    public interface IOEMLicenseChecker : Valnenix.CLM.CLS.Interfaces.IOemValidAgentChecker
    {
        #region Public Properties

        /// <summary>
        /// Gets the version that the OEM checker is compatible with
        /// </summary>
        string CompatV { get; }

        #endregion
        
        /// <summary>
        /// Determines if the supplied path or drive is recognized as an valid source
        /// </summary>
        /// <param name="oemInformation">
        /// License check information 
        /// </param>
        /// <param name="sourceID">
        /// The source ID. 
        /// </param>
        /// <param name="promptForCredentials">
        /// Allows the OEM license checker, if required, to prompt the user for valid credentials 
        /// </param>
        /// <param name="errorMessage">
        /// The error message if the method returns false. Otherwise an empty string.
        /// </param>      
        /// <returns>
        /// Returns true if the path is valid, otherwise false.
        /// </returns>
        bool IsAValidOEMPath(IOEMCheckInformation oemInformation, string sourceID, bool promptForCredentials, out string errorMessage);   

        /// <summary>
        /// This method is called to check whether a valid OEM agent has been run.
        /// </summary>
        /// <param name="oemInformation">
        /// License check information 
        /// </param>
        /// <param name="errorMessage">
        /// The error message as to why no agent has been run. Can be prompted from this method.
        /// </param>
        /// <returns>
        /// Returns true if a valid OEM agent has run, otherwise false.
        /// </returns>
        bool IsOkayToRun(IOEMCheckInformation oemInformation, out string errorMessage);  

        /// <summary>
        /// This method is called to check whether a valid OEM agent has been run.
        /// </summary>
        /// <param name="oemInformation">
        /// License check information 
        /// </param>
        /// <param name="machineNameOrAddress">
        /// A string representing the unique machine identifier (e.g. IPAddress)
        /// </param>
        /// <param name="errorMessage">
        /// The error message as to why no agent has been run. Can be prompted from this method.
        /// </param>
        /// <returns>
        /// Returns true if a valid OEM agent has run, otherwise false.
        /// </returns>
        bool IsAValidOemComputer(IOEMCheckInformation oemInformation, string machineNameOrAddress, out string errorMessage);  

        /// <summary>
        /// This method is called by the parent application to get any OEM license check UI 
        /// </summary>
        /// <param name="oemInformation">
        /// License check information 
        /// </param>
        /// <returns>Returns an OEM licensing interface</returns>
        IOEMLicensingUI GetUserInterface(IOEMCheckInformation oemInformation);  
    }
}
