// Stand-in for SQL Server, which can't be had here: a small TDS 7.4 server on loopback, enough for
// System.Data.SqlClient and for the statements that ServerConnection sends. It keeps databases, logins,
// database users and db_owner members in memory. Arguments: port, admin login, admin password.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    public class TdsServer
    {
        private const string Identifier = @"\[((?:[^\]]|\]\])*)\]";
        private const string Literal = @"N'((?:[^']|'')*)'";
        private static readonly StringComparer IgnoreCase = StringComparer.OrdinalIgnoreCase;

        private readonly object sync = new object();
        private readonly HashSet<string> databases = new HashSet<string>(new[] { "master", "tempdb", "model", "msdb" }, IgnoreCase);
        private readonly Dictionary<string, string> logins = new Dictionary<string, string>(IgnoreCase);
        private readonly Dictionary<string, Dictionary<string, string>> users = new Dictionary<string, Dictionary<string, string>>(IgnoreCase);
        private readonly Dictionary<string, HashSet<string>> owners = new Dictionary<string, HashSet<string>>(IgnoreCase);
        private TcpListener listener;

        public TdsServer(string adminLogin, string adminPassword)
        {
            logins[adminLogin] = adminPassword;
        }

        public static void Main(string[] args)
        {
            new TdsServer(args[1], args[2]).Start(int.Parse(args[0]));
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                string database = null;
                byte type;
                byte[] message;
                try
                {
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        var reply = new Reply();
                        bool open = true;
                        // Every other request type gets only an empty DONE, with the
                        // acknowledgement flag for an attention. Transaction-manager requests are
                        // therefore not carried out here, unlike SQL Server.
                        if (type == 0x12)
                            PreLogin(reply);
                        else if (type == 0x10)
                            open = Login(message, reply, ref database);
                        else if (type == 0x01)
                            Execute(Encoding.Unicode.GetString(message.Skip(BitConverter.ToInt32(message, 0)).ToArray()), new Dictionary<string, string>(), ref database, reply, 0xFD);
                        else if (type == 0x03)
                            Rpc(message, ref database, reply);
                        else
                            reply.Done(0xFD, type == 0x06 ? 0x20 : 0, 0);
                        reply.Send(stream);
                        if (!open)
                            return;
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            do
            {
                if (!ReadExactly(stream, header, 8))
                    return null;
                type = header[0];
                var payload = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadExactly(stream, payload, payload.Length))
                    return null;
                message.Write(payload, 0, payload.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) == 0)
                    return false;
            return true;
        }

        private static void PreLogin(Reply reply)
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, MARS (off), then their data
            reply.Bytes(0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF);
            reply.Bytes(15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00);
        }

        private bool Login(byte[] message, Reply reply, ref string database)
        {
            string user = Field(message, 40, false), password = Field(message, 44, true);
            string requested = Field(message, 68, false);
            requested = requested.Length == 0 ? "master" : requested;
            lock (sync)
            {
                string expected;
                // Only the login name, password and the existence of the database are checked. SQL
                // Server also refuses a login that has no user in the requested database unless
                // the login has server-wide rights.
                if (!logins.TryGetValue(user, out expected) || expected != password)
                    return reply.Error(18456, 14, "Login failed for user '" + user + "'.", 0xFD);
                if (!databases.Contains(requested))
                    return reply.Error(4060, 11, "Cannot open database \"" + requested + "\" requested by the login. The login failed.", 0xFD);
            }
            reply.DatabaseChange(requested, "master");
            database = requested;
            reply.Token(0xE3, w => w.Bytes(7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0));
            reply.Token(0xAD, w =>
            {
                w.Bytes(1, 0x74, 0x00, 0x00, 0x04);
                w.BVarChar("SQL Server stand-in");
                w.Bytes(15, 0, 0x07, 0xD0);
            });
            reply.Done(0xFD, 0, 0);
            return true;
        }

        private static string Field(byte[] message, int position, bool password)
        {
            int offset = BitConverter.ToUInt16(message, position), length = BitConverter.ToUInt16(message, position + 2) * 2;
            byte[] bytes = message.Skip(offset).Take(length).ToArray();
            if (password)
                bytes = bytes.Select(b => (byte)(b ^ 0xA5)).Select(b => (byte)(b << 4 | b >> 4)).ToArray();
            return Encoding.Unicode.GetString(bytes);
        }

        private void Rpc(byte[] message, ref string database, Reply reply)
        {
            int position = BitConverter.ToInt32(message, 0);
            int nameLength = BitConverter.ToUInt16(message, position);
            position += 2;
            bool executeSql = nameLength == 0xFFFF ? BitConverter.ToUInt16(message, position) == 10 : IgnoreCase.Equals(Encoding.Unicode.GetString(message, position, nameLength * 2), "sp_executesql");
            position += (nameLength == 0xFFFF ? 2 : nameLength * 2) + 2;

            var values = new List<KeyValuePair<string, string>>();
            while (executeSql && position < message.Length)
            {
                string name = Encoding.Unicode.GetString(message, position + 1, message[position] * 2);
                position += 1 + message[position] * 2 + 1;
                // SQL Server accepts sp_executesql parameters of every type; this stub refuses all
                // but two type codes and ends the call with error 8016.
                if (message[position] != 0xE7 && message[position] != 0xEF)
                {
                    reply.Error(8016, 16, "The stand-in takes nvarchar parameters only.", 0xFE);
                    return;
                }
                int length = BitConverter.ToUInt16(message, position + 8);
                position += 10;
                values.Add(new KeyValuePair<string, string>(name, length == 0xFFFF ? null : Encoding.Unicode.GetString(message, position, length)));
                position += length == 0xFFFF ? 0 : length;
            }
            // Only sp_executesql is run; any other procedure gets error 2812, whereas SQL Server
            // runs any procedure that exists.
            if (!executeSql || values.Count == 0)
            {
                reply.Error(2812, 16, "Could not find stored procedure.", 0xFE);
                return;
            }
            // The second parameter, which for sp_executesql is the declaration list, is skipped
            // unchecked, whereas SQL Server checks the values against it.
            Execute(values[0].Value, values.Skip(2).ToDictionary(x => x.Key, x => x.Value, IgnoreCase), ref database, reply, 0xFE);
        }

        private void Execute(string sql, Dictionary<string, string> parameters, ref string database, Reply reply, byte done)
        {
            sql = sql.Trim().TrimEnd(';');
            Match m;
            lock (sync)
            {
                // Only statements of the shapes below are understood. Any other SQL, including
                // valid T-SQL, gets error 102, where SQL Server would run it. This count query
                // also matches only a parameter, not a literal name.
                if ((m = Regex.Match(sql, @"^SELECT Count\(name\) FROM master\.dbo\.sysdatabases WHERE name=(@\w+)$", RegexOptions.IgnoreCase)).Success)
                {
                    string name;
                    parameters.TryGetValue(m.Groups[1].Value, out name);
                    reply.IntResult(name != null && databases.Contains(name) ? 1 : 0);
                    reply.Done(done, 0x10, 1);
                    return;
                }
                if ((m = Match(sql, "^CREATE DATABASE " + Identifier + "$")).Success)
                {
                    // Only the name is recorded and no files are made. Every login may create
                    // databases, logins and users here, while SQL Server requires permissions such
                    // as CREATE ANY DATABASE and ALTER ANY LOGIN.
                    if (!databases.Add(Name(m, 1)))
                        reply.Error(1801, 16, "Database '" + Name(m, 1) + "' already exists. Choose a different database name.", done);
                }
                else if ((m = Match(sql, "^(?:ALTER DATABASE " + Identifier + " SET AUTO_CLOSE OFF|USE " + Identifier + ")$")).Success)
                {
                    string name = m.Groups[1].Success ? Name(m, 1) : Name(m, 2);
                    if (!databases.Contains(name))
                        reply.Error(911, 16, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.", done);
                    else if (m.Groups[2].Success)
                    {
                        reply.DatabaseChange(name, database);
                        database = name;
                    }
                }
                else if ((m = Match(sql, "^CREATE LOGIN " + Identifier + " WITH PASSWORD=" + Literal + "(?:,.*)?$")).Success)
                {
                    // Options after the password are accepted but ignored, and no password policy
                    // is checked, whereas SQL Server applies both.
                    if (logins.ContainsKey(Name(m, 1)))
                        reply.Error(15025, 16, "The server principal '" + Name(m, 1) + "' already exists.", done);
                    else
                        logins[Name(m, 1)] = m.Groups[2].Value.Replace("''", "'");
                }
                else if ((m = Match(sql, "^ALTER LOGIN " + Identifier + " WITH PASSWORD=" + Literal + "$")).Success)
                {
                    if (!logins.ContainsKey(Name(m, 1)))
                        reply.Error(15151, 16, "Cannot alter the login '" + Name(m, 1) + "', because it does not exist or you do not have permission.", done);
                    else
                        logins[Name(m, 1)] = m.Groups[2].Value.Replace("''", "'");
                }
                else if ((m = Match(sql, "^CREATE USER " + Identifier + " FOR LOGIN " + Identifier + "$")).Success)
                {
                    Dictionary<string, string> databaseUsers;
                    if (!users.TryGetValue(database, out databaseUsers))
                        users[database] = databaseUsers = new Dictionary<string, string>(IgnoreCase);
                    if (databaseUsers.ContainsKey(Name(m, 1)))
                        reply.Error(15023, 16, "User, group, or role '" + Name(m, 1) + "' already exists in the current database.", done);
                    else if (!logins.ContainsKey(Name(m, 2)))
                        reply.Error(15007, 16, "'" + Name(m, 2) + "' is not a valid login or you do not have permission.", done);
                    else
                        databaseUsers[Name(m, 1)] = Name(m, 2);
                }
                else if ((m = Match(sql, @"^ALTER ROLE \[db_owner\] ADD MEMBER " + Identifier + "$")).Success)
                {
                    if (!users.ContainsKey(database) || !users[database].ContainsKey(Name(m, 1)))
                        reply.Error(15151, 16, "Cannot add the principal '" + Name(m, 1) + "', because it does not exist or you do not have permission.", done);
                    else if (!owners.ContainsKey(database))
                        owners[database] = new HashSet<string>(new[] { Name(m, 1) }, IgnoreCase);
                    else
                        owners[database].Add(Name(m, 1));
                }
                else
                    reply.Error(102, 15, "Incorrect syntax near '" + sql + "'.", done);
            }
            if (!reply.Failed)
                reply.Done(done, 0, 0);
        }

        private static Match Match(string sql, string pattern)
        {
            return Regex.Match(sql, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        private static string Name(Match m, int group)
        {
            return m.Groups[group].Value.Replace("]]", "]");
        }

        private class Reply
        {
            private readonly MemoryStream buffer = new MemoryStream();

            public bool Failed { get; private set; }

            public void Bytes(params byte[] bytes)
            {
                buffer.Write(bytes, 0, bytes.Length);
            }

            public void Int(long value, int size)
            {
                Bytes(BitConverter.GetBytes(value).Take(size).ToArray());
            }

            public void BVarChar(string text)
            {
                Bytes((byte)text.Length);
                Bytes(Encoding.Unicode.GetBytes(text));
            }

            public void Token(byte token, Action<Reply> write)
            {
                var body = new Reply();
                write(body);
                Bytes(token);
                Int(body.buffer.Length, 2);
                body.buffer.WriteTo(buffer);
            }

            public void DatabaseChange(string newName, string oldName)
            {
                Token(0xE3, w =>
                {
                    w.Bytes(1);
                    w.BVarChar(newName);
                    w.BVarChar(oldName ?? string.Empty);
                });
            }

            public void IntResult(int value)
            {
                // COLMETADATA with one nameless nullable int column, then its row
                Bytes(0x81, 1, 0, 0, 0, 0, 0, 0x01, 0x00, 0x26, 4, 0, 0xD1, 4);
                Int(value, 4);
            }

            public bool Error(int number, byte severity, string text, byte done)
            {
                Token(0xAA, w =>
                {
                    w.Int(number, 4);
                    w.Bytes(1, severity);
                    w.Int(text.Length, 2);
                    w.Bytes(Encoding.Unicode.GetBytes(text));
                    w.BVarChar("127.0.0.1");
                    w.BVarChar(string.Empty);
                    w.Int(1, 4);
                });
                Done(done, 0x02, 0);
                Failed = true;
                return false;
            }

            public void Done(byte token, int status, long rowCount)
            {
                Bytes(token);
                Int(status, 2);
                Int(0, 2);
                Int(rowCount, 8);
            }

            public void Send(Stream stream)
            {
                byte[] data = buffer.ToArray();
                int offset = 0;
                do
                {
                    int size = Math.Min(4088, data.Length - offset);
                    bool last = offset + size == data.Length;
                    // Replies are cut into packets of at most 4096 bytes whatever packet size the
                    // client requested at login; SQL Server confirms the requested size and uses
                    // it.
                    stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, 1, 0 }, 0, 8);
                    stream.Write(data, offset, size);
                    offset += size;
                } while (offset < data.Length);
            }
        }
    }
}
