/*
 * Plain data that GetInfo returns as JSON: service version, the server and database from the
 * connection string, and two values from the common preferences.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;

namespace Ralrolio.Evolution.WCF.Server
{
    public class ServiceInfo
    {
        public string Version { get; set; }
        public string Database { get; set; }
        public string Server { get; set; }
        public string ClienteRazonSocial { get; set; }
        public string ClienteNifCif { get; set; }
    }
}
