/*
 * Client-side contract for listing the server's services, opening and closing sessions on them,
 * running commands and renewing. Each call reports success as a bool, with any data in out
 * parameters. CommandObjectType selects the kind of command object a session uses.
 */
using System;
using System.Collections.Generic;

namespace LannoNex.PCAS.ServerInterface
{
    public interface IClientServicesProvider
    {
        bool GetServiceList(bool availableOnly, out List<ServiceInformation> serviceList);
        bool OpenServiceSessions(List<uint> serviceList, CommandObjectType commandObjectType);
        bool CloseServiceSessions();
        bool DoServiceCommand(UInt32 sessionNumber, UInt32 serviceCommand, object commandParameters, out object commandResults);
        bool Renew();
    }

    public enum CommandObjectType
    {
        CommandObject_Config,
        CommandObject_Service,
        FTCAPI,
        XMLContainer
    };
}
