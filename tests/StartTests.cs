/*
 * Checks what application start-up left in place and how WriteConnectionString updates the
 * program's config file. The first test opens the configured catalog with the application's own
 * login, then checks the sessions, the thread principal and label translation. The second writes a
 * changed connection string, reads it back, deletes the entry from the file and writes again to
 * show the entry is added back. It finally restores the original string.
 */
using Ralrolio.Core.Application.Authentication;
using Ralrolio.Core.Infraestructure.Utils.ResourceProviders;
using Ralrolio.Evolution.Application.Helpers;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Ralrolio.Evolution.WCF.Server.Tests
{
    public class StartTests
    {
        [Fact]
        public void ApplicationStart_PreparesTheDatabaseAndTheSessions()
        {
            var settings = TestServer.Settings;

            // the database and the application's login were created: the login opens the new database
            string ralrolioUser = ServerConnection.GetConnectionStringMaster(settings.DataSource, settings.InitialCatalog, "RalrolioUser", "YOUR_DB_PASSWORD");
            using (var connection = new SqlConnection(ralrolioUser))
            {
                connection.Open();
                // Open throws if the login cannot reach the catalog, so reaching this check
                // already proves access.
                Assert.Equal(settings.InitialCatalog, connection.Database);
            }
            Assert.NotNull(SessionsInformation.Sessions);
            // Only the prefix of the principal's type name is checked.
            Assert.StartsWith("Principal", Thread.CurrentPrincipal.GetType().Name);
            // A label that translates to something other than its key shows the resource provider
            // was set up.
            Assert.NotEqual("ImposibleConectarBD", ResourceProviderFactory.TranslateLabel("ImposibleConectarBD"));
        }

        [Fact]
        public void WriteConnectionString_WritesTheProgramsConfigFile()
        {
            // Changing the catalog name makes the written value differ from the current one, so
            // reading it back proves a write happened.
            string written = TestServer.ConnectionString.Replace("RalrolioPruebas", "RalrolioEscrita");
            try
            {
                Assert.True(ServerConnection.WriteConnectionString(written));
                // The configuration is opened afresh so the value is read from the file, not from
                // settings already loaded.
                var saved = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).ConnectionStrings.ConnectionStrings["Ralrolio"];
                Assert.Equal(written, saved.ConnectionString);

                // the program's running settings still name it, the file no longer holds it: it is added again
                string file = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
                // The pattern removes the whole self-closing add element named Ralrolio from the
                // file's text.
                File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), "<add name=\"Ralrolio\"[^>]*/>", ""));
                Assert.True(ServerConnection.WriteConnectionString(written));
                saved = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).ConnectionStrings.ConnectionStrings["Ralrolio"];
                Assert.Equal(written, saved.ConnectionString);
            }
            finally
            {
                // Restoring the original string keeps later tests pointed at the test catalog,
                // even if an assertion above failed.
                ServerConnection.WriteConnectionString(TestServer.ConnectionString);
            }
        }
    }
}
