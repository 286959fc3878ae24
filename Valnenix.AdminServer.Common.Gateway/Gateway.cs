/*
 * Wraps one ClientAccessModule behind methods that take and return plain strings, string arrays
 * and objects instead of the module's own types. Each public method forwards to a private
 * counterpart. The service-list and open-services paths convert ServiceInformation and
 * ServiceSessionInformation values to and from strings around the module call. A caller connects,
 * lists services, opens the chosen ones to get session strings, sends commands by session number
 * and finally calls Dispose.
 */
using System;
using System.Collections.Generic;
using Valnenix.AdminServer.Common.Cam;
using Valnenix.General;
using Valnenix.PCAS.ServerInterface;

namespace Valnenix.AdminServer.Common.Gateway
{
  public class Gateway
  {
    /// <summary>
    /// The module is created once here and used by every later call, so all calls share its state.
    /// </summary>
    public Gateway()
    {
      myClientAccessModule = new ClientAccessModule();
    }
    public bool Connect(
      string applicationName,
      string version,
      string progressDialogAssemblyName,
      IntPtr parentControl,
      bool manage,
      bool consoleMode,
      string optionalServerInfo,
      ref bool automatic)
    {
      return privateConnect(
        applicationName,
        version,
        progressDialogAssemblyName,
        parentControl,
        manage,
        consoleMode,
        optionalServerInfo,
        ref automatic);
    }
    public bool GetArrayOfServiceInformationStrings(out string[] serviceInformationStringArray)
    {
      return privateGetArrayOfServiceInformationStrings(out serviceInformationStringArray);
    }
    public bool OpenServicesByStringArrays(
      string[] serviceInformationStringArray,
      out string[] serviceSessionInformationStringArray)
    {
      return privateOpenServicesByStringArrays(
        serviceInformationStringArray, out serviceSessionInformationStringArray);
    }
    public bool DoServiceCommand(
      uint sessionNumber, uint serviceCommandID, object commandParameters, out object commandResults)
    {
      return privateDoServiceCommand(sessionNumber, serviceCommandID, commandParameters, out commandResults);
    }
    /// <summary>
    /// Disposes the shared module; nothing here creates a new one, so any later call still goes to
    /// the disposed module.
    /// </summary>
    public void Dispose()
    {
      myClientAccessModule.Dispose();
    }
    private bool privateConnect(
      string applicationName,
      string version,
      string progressDialogAssemblyName,
      IntPtr parentControl,
      bool manage,
      bool consoleMode,
      string optionalServerInfo,
      ref bool automatic)
    {
      ServerInfo serverInfo = null;
      // With an empty string the parsing step is skipped and a null ServerInfo goes to the module.
      // Any other value is parsed, and if parsing throws, the method returns false without trying
      // to connect.
      if (optionalServerInfo != string.Empty)
      {
        try
        {
          serverInfo = new ServerInfo(optionalServerInfo, ServerInfo.ServerLocationSource.FromFunction);
        }
        catch (System.Exception)
        {
          return false;
        }
      }
      // The fourth argument is always false here. The flag automatic is passed on by reference, so
      // whatever the module sets reaches the caller.
      return myClientAccessModule.Connect(
        new ApplicationInfo(applicationName, version),
        progressDialogAssemblyName,
        parentControl,
        false,
        manage,
        consoleMode,
        serverInfo,
        ref automatic);
    }
    private bool privateGetArrayOfServiceInformationStrings(out string[] serviceInformationStringArray)
    {
      List<ServiceInformation> serviceInformationList = new List<ServiceInformation>();
      // The module's result is kept until the end. Whatever it left in the list is turned into
      // strings even when the call reports failure.
      bool success = myClientAccessModule.GetServiceList(ref serviceInformationList);
      List<string> serviceInformationStringList = new List<string>();
      foreach (ServiceInformation serviceInformation in serviceInformationList)
      {
        serviceInformationStringList.Add(serviceInformation.ToString());
      }
      serviceInformationStringArray = serviceInformationStringList.ToArray();
      return success;
    }
    private bool privateOpenServicesByStringArrays(
      string[] serviceInformationStringArray,
      out string[] serviceSessionInformationStringArray)
    {
      List<ServiceInformation> serviceInformationList = new List<ServiceInformation>();
      // A string that PCASFromString rejects is dropped silently. The open request may then hold
      // fewer services than were passed in, and a bad string does not by itself make the method
      // return false.
      foreach (string serviceInformationString in serviceInformationStringArray)
      {
        ServiceInformation serviceInformation = new ServiceInformation();
        if (ServiceInformation.PCASFromString(serviceInformationString, ref serviceInformation))
        {
          serviceInformationList.Add(serviceInformation);
        }
      }
      List<ServiceSessionInformation> serviceSessionInformationList = new List<ServiceSessionInformation>();
      // Sessions are always opened with the WinForms command object type, and each session the
      // module returns becomes one string through ToString.
      bool success = myClientAccessModule.OpenServices(
        serviceInformationList, CommandObjectType.WinForms, ref serviceSessionInformationList);
      List<string> serviceSessionInformationStringList = new List<string>();
      foreach (ServiceSessionInformation serviceSessionInformation in serviceSessionInformationList)
      {
        serviceSessionInformationStringList.Add(serviceSessionInformation.ToString());
      }
      serviceSessionInformationStringArray = serviceSessionInformationStringList.ToArray();
      return success;
    }
    private bool privateDoServiceCommand(
      uint sessionNumber, uint serviceCommandID, object commandParameters, out object commandResults)
    {
      // The out parameter must be assigned before it can be passed by reference, and the module
      // may then replace it with the command's results.
      commandResults = null;
      return myClientAccessModule.DoServiceCommand(
        sessionNumber, serviceCommandID, commandParameters, ref commandResults);
    }
    /// <summary>
    /// Address and Port are read directly from the module on each access.
    /// </summary>
    public string Address { get { return myClientAccessModule.Address; } }
    public ushort Port { get { return myClientAccessModule.Port; } }
    private ClientAccessModule myClientAccessModule;
  }
}
