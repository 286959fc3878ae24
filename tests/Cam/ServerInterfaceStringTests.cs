/*
 * These tests turn server-interface objects into text and back: a ServerInfo string is read back
 * as the same address and port, a ServiceInformation string parses back into equal fields, a
 * string with a non-numeric ID is refused, and a ServiceSessionInformation string holds the
 * service ID and then the session number as bracketed fields separated by semicolons.
 */
using LannoNex.General;
using LannoNex.PCAS.ServerInterface;
using Xunit;

namespace LannoNex.Tests.Cam
{
    public class ServerInterfaceStringTests
    {
        [Fact]
        public void ServerInfoStringGivesBackAddressAndPort()
        {
            string text = new ServerInfo("admin.example", 18087, ServerInfo.ServerLocationSource.ManuallyEntered).ToString();

            ServerInfo back = new ServerInfo(text, ServerInfo.ServerLocationSource.Registry);

            // The source given to the constructor that parses the string does not matter here;
            // only the address and port must come back.
            Assert.Equal("admin.example:18087", back.AddressAndPort());
            Assert.True(ServerInfo.MachineNameMatches(text, "admin.example"));
        }

        [Fact]
        public void ServiceInformationStringParsesBack()
        {
            string text = new ServiceInformation("Auditing Service", "1.0", 7, true).ToString();

            ServiceInformation back;
            Assert.True(ServiceInformation.PCASFromString(text, out back));

            // The ID is compared as 7u because it comes back as an unsigned integer, and boxed int
            // 7 would not be equal to it.
            Assert.Equal(new object[] { "Auditing Service", "1.0", 7u, true }, new object[] { back.Name, back.Version, back.ID, back.Mandatory });
        }

        [Fact]
        public void ServiceInformationWithBadIdIsRefusedAndLeftEmpty()
        {
            ServiceInformation back;
            // The fields are the mandatory flag, the ID, the name and the version in that order,
            // and the text in the ID field is not a number.
            Assert.False(ServiceInformation.PCASFromString("[True];[seven];[Auditing Service];[1.0]", out back));
            Assert.False(back.ServiceIDIsValid());
        }

        [Fact]
        public void ServiceSessionStringHoldsServiceIdThenSessionNumber()
        {
            string text = new ServiceSessionInformation(7, 2, CommandObjectType.XMLContainer).ToString();

            // Index 0 and index 1 are the first and second bracketed fields of the text.
            Assert.Equal("7", StringOperations.GetBracketedStringWithIndex(text, 0, ';'));
            Assert.Equal("2", StringOperations.GetBracketedStringWithIndex(text, 1, ';'));
        }
    }
}
