using Ralrolio.Core.Infraestructure.CrossCutting.Logging;
using Ralrolio.Core.Infraestructure.Utils.ResourceProviders;
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace Ralrolio.Evolution.WCF.Server
{
    /// <summary>
    /// Prepares the SQL Server database and the application login, and stores the connection string
    /// in the configuration file.
    /// </summary>
    public static class ServerConnection
    {
        private static string connectionStringName = "Ralrolio";
        private static string ralrolioUser = "RalrolioUser";
        private static string contrasena = "YOUR_DB_PASSWORD";

        /// <summary>
        /// Example: ("srv", "Db", "sa", "x") gives "Data Source=srv;Initial Catalog=Db;Integrated
        /// Security=False;User ID=sa;Password=x;MultipleActiveResultSets=True". The password
        /// defaults to empty.
        /// </summary>
        public static string GetConnectionStringMaster(string Servidor, string databaseName, string Usuario, string Contrasena = "")
        {
            return @"Data Source="+ Servidor +";Initial Catalog=" + databaseName+ ";Integrated Security=False;"+
                   "User ID="+Usuario+";Password="+Contrasena+";MultipleActiveResultSets=True";
        }



        /// <summary>
        /// Prepara la base de datos donde se va a trabajar. Si no existe la base de datos, la crea
        /// junto con el usuario de la aplicación. Si supera todos los test devuelve true
        /// </summary>
        public static bool PrepareDatabase(string connectionStringMaster, string initialCatalog)
        {
            // Never throws; any failure is logged and reported as false. An existing database is
            // left untouched, and the login and user are created only together with a new
            // database.
            bool result = true;
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(connectionStringMaster))
                {
                    sqlConnection.Open();
                    if (sqlConnection.State == System.Data.ConnectionState.Open)
                    {
                        using (SqlCommand sqlCommand = new SqlCommand())
                        {
                            sqlCommand.Connection = sqlConnection;
                            if (DatabaseExists(sqlCommand, initialCatalog))
                            {
                            }
                            else
                            {
                                CreateDatabase(sqlCommand, initialCatalog);
                                try
                                {
                                    // A failure here is ignored, so a newly created database still
                                    // counts as success.
                                    CreateRalrolioUser(sqlCommand, initialCatalog);
                                }
                                catch (Exception ex)
                                {
                                    //No hacemos nada
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception(ResourceProviderFactory.TranslateLabelWithColon("ImposibleConectarBD") + " " + connectionStringMaster);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerManager.GetLogger<ApplicationInitializer>().Error("PrepareDatabase", ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Updates the named entry or adds it, then refreshes the section so ConfigurationManager
        /// sees the new value without a restart. It returns true or throws, never false.
        /// </summary>
        public static bool WriteConnectionString(string connectionString) {
            bool result = false;

            try {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (config.ConnectionStrings.ConnectionStrings.Count > 0 &&
                    config.ConnectionStrings.ConnectionStrings[connectionStringName] != null)
                {
                    config.ConnectionStrings.ConnectionStrings[connectionStringName].ConnectionString = connectionString;
                    config.ConnectionStrings.ConnectionStrings[connectionStringName].ProviderName = "System.Data.SqlClient";
                }
                else
                    config.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings(connectionStringName, connectionString, "System.Data.SqlClient"));
                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("connectionStrings");
                result = true;
            } catch (Exception ex) {
                throw ex;
            }

            return result;
        }


        /// <summary>
        /// Si el catalogo inicial existe ya en la base de datos, devuelve true;
        /// no realiza més comprobacions.
        /// </summary>
        private static bool DatabaseExists(SqlCommand sqlCommand, string initialCatalog)
        {
            // The catalog name goes in as a parameter here. Parameters are cleared afterwards
            // because the same SqlCommand is reused for the DDL that follows.
            sqlCommand.CommandText = "SELECT Count(name) FROM master.dbo.sysdatabases WHERE name=@name";
            sqlCommand.Parameters.AddWithValue("@name", (object)initialCatalog ?? DBNull.Value);
            bool result = Convert.ToInt32(sqlCommand.ExecuteScalar()) > 0;
            sqlCommand.Parameters.Clear();
            return result;
        }



        /// <summary>
        /// DDL cannot take names as parameters, so the catalog is bracket-quoted instead.
        /// </summary>
        private static void CreateDatabase(SqlCommand sqlCommand, string initialCatalog)
        {
            ExecSql(sqlCommand, "CREATE DATABASE [" + QuoteName(initialCatalog) + "]");
            // Keeps the database open between connections.
            ExecSql(sqlCommand, "ALTER DATABASE [" + QuoteName(initialCatalog) + "] SET AUTO_CLOSE OFF");
        }

        private static void ExecSql(SqlCommand sqlCommand, string sql)
        {
            sqlCommand.CommandText = sql;
            sqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Only doubles closing brackets; callers add the surrounding brackets. Example: "a]b"
        /// becomes [a]]b]. A null name stays null.
        /// </summary>
        private static string QuoteName(string name)
        {
            return name?.Replace("]", "]]");
        }


        /// <summary>
        /// Crea el usuario de modificación de la base de datos, si ya existeix el usuario no ocurreix res. Este usuari
        /// es una maner de conneixe si s'ha tingut permissos o no, ya que el que es fa és provar de crear un usuari de login, s'haja pogut o no
        /// l'altra part es crea un usuari per a la base de dades
        /// </summary>
        private static void CreateRalrolioUser(SqlCommand sqlCommand, string initialCatalog)
        {
            // Logins are server-level and are created from master; the database user is created
            // after switching to the catalog.
            ExecSql(sqlCommand, "USE [master]");


            // Creación de Login
            try
            {
                ExecSql(sqlCommand, "CREATE LOGIN [" + ralrolioUser + "] WITH PASSWORD=N'', DEFAULT_DATABASE=[" + QuoteName(initialCatalog) + "], CHECK_EXPIRATION=OFF, CHECK_POLICY=OFF");
            }
            catch (Exception ex)
            {
                //No hacemos nada
            }
            // Creación de Usuario
            ExecSql(sqlCommand, "ALTER LOGIN [" + ralrolioUser + "] WITH PASSWORD=N'" + contrasena + "'");


            ExecSql(sqlCommand, "USE [" + QuoteName(initialCatalog) + "]");
            try
            {
                ExecSql(sqlCommand, "CREATE USER [" + ralrolioUser + "] FOR LOGIN [" + ralrolioUser + "]");
            }
            catch (Exception ex)
            {
                //No hacemos nada
            }
            // Always reapplied, even when the user already existed.
            ExecSql(sqlCommand, "ALTER ROLE [db_owner] ADD MEMBER [" + ralrolioUser + "]");

        }

    }
}
