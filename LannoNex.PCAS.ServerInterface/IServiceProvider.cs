/*
 * Per-connection server object returned by IConnectionProvider.Connect. Several calls return
 * System.Web.UI.Pair, so callers unpack First and Second by position. Inside this namespace, the
 * name resolves to this interface rather than System.IServiceProvider.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;

namespace LannoNex.PCAS.ServerInterface
{
    public interface IServiceProvider : IDisposable
    {
        Pair GetServiceList(bool availableOnly);
        Pair OpenServiceSessions(List<UInt32> serviceList, CommandObjectType commandObjectType);
        void CloseServiceSessions(List<ServiceSessionInformation> serviceList);
        Pair DoServiceCommand(uint sessionHandle, uint serviceCommand, object commandParameters, uint retryCount);
        void Renew();
        void Disconnect();

        string MachineName { get; }
    }
}
