/*
 * These tests write server addresses to the registry and read them back: a user's list with the
 * source of each entry, a single local server under the machine key, and one address added to the
 * list. They run against registry folders prepared for the test run, so state lasts from one test
 * to the next and tests that rely on an empty list clear it first. Writing through
 * ClientSettingsForServerLocation and reading through ALVIRIORegistryManager, or the other way
 * round, shows that both use the same stored list.
 */
using System.Collections.Generic;
using LannoNex.AdminServer.Common.Cam;
using LannoNex.PCAS.ServerInterface;
using Xunit;

namespace LannoNex.Tests.Cam
{
    /// <summary>
    /// test.sh points the registry at a temporary folder (HOME for the user's list, MONO_REGISTRY_PATH
    /// for the local server).
    /// </summary>
    public class ServerRegistryTests
    {
        [Fact]
        public void UserServerListIsReadBackInOrderWithItsSourcesThenCleared()
        {
            ClientSettingsForServerLocation settings = new ClientSettingsForServerLocation();
            settings.PutServerListToRegistry(new List<ServerInfo>
            {
                new ServerInfo("admin.example", 18087, ServerInfo.ServerLocationSource.ManuallyEntered),
                new ServerInfo("10.0.0.2", 2000, ServerInfo.ServerLocationSource.ActiveDirectoryServices)
            });

            List<ServerInfo> read = ALVIRIORegistryManager.Client_GetServerListFromRegistry();

            Assert.Equal(new[] { "admin.example:18087", "10.0.0.2:2000" }, read.ConvertAll(s => s.AddressAndPort()).ToArray());
            // Each entry keeps its own source, so ActiveDirectoryServices is not folded into
            // ManuallyEntered.
            Assert.Equal(new[] { ServerInfo.ServerLocationSource.ManuallyEntered, ServerInfo.ServerLocationSource.ActiveDirectoryServices },
                         read.ConvertAll(s => s.LocationSource).ToArray());

            ALVIRIORegistryManager.Client_ClearServerListFromRegistry();
            // Clearing through the manager must leave the list that the settings object reads
            // empty.
            Assert.Empty(settings.GetServerListFromRegistry());
        }

        [Fact]
        public void LocalServerIsReadBackFromTheMachineKey()
        {
            ALVIRIORegistryManager.Client_PutLocalServerAddressInRegistry(new ServerInfo("localhost", 18088, ServerInfo.ServerLocationSource.ManuallyEntered));

            ServerInfo local = ALVIRIORegistryManager.Client_GetLocalServerAddressFromRegistry();

            Assert.Equal("localhost:18088", local.AddressAndPort());
            // The local server comes back marked Registry, not ManuallyEntered, so the source it
            // was written with is not kept.
            Assert.Equal(ServerInfo.ServerLocationSource.Registry, local.LocationSource);
        }

        [Fact]
        public void ServerAddedToTheListIsReadBack()
        {
            // Cleared first because another test may have left entries, and xUnit does not fix the
            // order in which tests run.
            ALVIRIORegistryManager.Client_ClearServerListFromRegistry();

            ALVIRIORegistryManager.Client_PutServerAddressInRegistry(new ServerInfo("admin.example", 18087, ServerInfo.ServerLocationSource.ManuallyEntered));

            Assert.Equal(new[] { "admin.example:18087" },
                         ALVIRIORegistryManager.Client_GetServerListFromRegistry().ConvertAll(s => s.AddressAndPort()).ToArray());
            ALVIRIORegistryManager.Client_ClearServerListFromRegistry();
        }
    }
}
