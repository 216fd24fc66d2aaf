/*
 * On server start-up, takes the server, user and password from the "Ralrolio" connection string
 * and builds a connection string for the master database from them. It then has ServerConnection
 * prepare the catalog that the original string names, turning a false result into an
 * InitializationException with a translated message. Client start-up returns at once.
 */
using Ralrolio.Core.Domain.Exceptions;
using Ralrolio.Core.Infraestructure.CrossCutting.Initialization;
using Ralrolio.Core.Infraestructure.Utils.ResourceProviders;
using System.Configuration;
using System.Data.SqlClient;

namespace Ralrolio.Evolution.WCF.Server
{
    public class ApplicationInitializer : IApplicationInitializer
    {
        public void InitializeApplication(bool isServer)
        {
            if (!isServer)
                return;

            // A missing "Ralrolio" entry makes the indexer return null, so this line throws
            // NullReferenceException before any connection is tried.
            var builder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["Ralrolio"].ConnectionString);
            string connectionStringMaster = ServerConnection.GetConnectionStringMaster(builder.DataSource, "master", builder.UserID, builder.Password);
            if (!ServerConnection.PrepareDatabase(connectionStringMaster, builder.InitialCatalog))
                throw new InitializationException(ResourceProviderFactory.TranslateLabel("ImposibleConectarBD"));
        }
    }
}
