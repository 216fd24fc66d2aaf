using Ralrolio.Evolution.WCF.Server;
using SqlServerStandIn;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralrolio.Evolution.WCF.Server.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on the port of the "Ralrolio" connection string, then the back end
    /// through Global.Application_Start, once for all the tests.
    /// </summary>
    public static class TestServer
    {
        public static readonly string ConnectionString = ConfigurationManager.ConnectionStrings["Ralrolio"].ConnectionString;

        static TestServer()
        {
            new TdsServer(Settings.UserID, Settings.Password).Start(int.Parse(Settings.DataSource.Split(',')[1]));

            typeof(Global).GetMethod("Application_Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new Global(), new object[] { null, EventArgs.Empty });
        }

        public static SqlConnectionStringBuilder Settings => new SqlConnectionStringBuilder(ConnectionString);
    }
}
