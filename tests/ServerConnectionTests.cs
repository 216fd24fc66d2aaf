/*
 * Checks that PrepareDatabase, given a connection string for master, succeeds for the configured
 * catalog and reports a failed login by returning false.
 */
using Xunit;

namespace Ralrolio.Evolution.WCF.Server.Tests
{
    public class ServerConnectionTests
    {
        [Fact]
        public void PrepareDatabase_KeepsAnExistingDatabaseAndFailsOnAWrongPassword()
        {
            var settings = TestServer.Settings;

            Assert.True(ServerConnection.PrepareDatabase(ServerConnection.GetConnectionStringMaster(settings.DataSource, "master", settings.UserID, settings.Password), settings.InitialCatalog));
            // The catalog differs here, but the wrong password is what the false result is
            // expected from; the call must return rather than throw.
            Assert.False(ServerConnection.PrepareDatabase(ServerConnection.GetConnectionStringMaster(settings.DataSource, "master", settings.UserID, "wrong"), "Otra"));
        }
    }
}
