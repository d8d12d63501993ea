// Stand-in for the program's SQL Server: a small TDS protocol listener on loopback that runs each
// statement it receives on a SQLite database (via Mono.Data.Sqlite). It is NOT the real server; it
// understands just enough TDS 7.4 for System.Data.SqlClient: PRELOGIN, LOGIN7, SQL batches and RPCs
// (sp_executesql with parameters, and stored procedures whose statement text is kept in the table
// StoredProcedures(spName NVARCHAR(128) PRIMARY KEY, spStatement NVARCHAR(4000))).
// Usage: SqlServerStandIn <port> <database file> <schema file>   (port 0 = any free port)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public class TdsListener : IDisposable
    {
        /// <summary>
        /// Replies are cut into packets of this size whatever size the client asked for at login,
        /// while SQL Server uses the size set at login and reports it in an ENVCHANGE token.
        /// </summary>
        const int PacketSize = 4096;
        const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
        static readonly DateTime Epoch = new DateTime(1900, 1, 1);
        /// <summary>
        /// Every client runs on the one SQLite connection behind this lock, so transactions and
        /// temporary tables are shared by all connections, unlike SQL Server, which keeps a
        /// separate session for each connection.
        /// </summary>
        static readonly object SqlLock = new object(); // serialises all SQLite access

        readonly TcpListener listener;
        readonly SqliteConnection db;
        readonly List<TcpClient> clients = new List<TcpClient>();
        volatile bool stopped;

        public int Port { get; private set; }

        public TdsListener(int port, string databaseFile, string schemaFile)
        {
            bool create = !File.Exists(databaseFile);
            db = new SqliteConnection("Data Source=" + databaseFile + ";Version=3");
            db.Open();
            if (create)
                using (var cmd = db.CreateCommand())
                {
                    cmd.CommandText = File.ReadAllText(schemaFile);
                    cmd.ExecuteNonQuery();
                }
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Start()
        {
            new Thread(AcceptLoop) { IsBackground = true, Name = "TDS accept" }.Start();
        }

        public void Dispose()
        {
            stopped = true;
            listener.Stop();
            lock (clients) { foreach (var c in clients) c.Close(); clients.Clear(); }
            lock (SqlLock) db.Dispose();
        }

        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn <port> <database file> <schema file>");
                return 2;
            }
            var tds = new TdsListener(int.Parse(args[0], CultureInfo.InvariantCulture), args[1], args[2]);
            tds.Start();
            Console.WriteLine("listening on 127.0.0.1:" + tds.Port);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        void AcceptLoop()
        {
            while (!stopped)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { if (stopped) return; continue; }
                lock (clients) clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true, Name = "TDS client" }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                int type;
                byte[] msg;
                while (!stopped && (msg = ReadMessage(stream, out type)) != null)
                {
                    var w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                    switch (type)
                    {
                        case 0x12: WritePrelogin(w); break;
                        // The LOGIN7 body is not read, so any user, password and database name are
                        // accepted and no database is chosen, while SQL Server checks the login
                        // and refuses one that fails.
                        case 0x10: WriteLoginAck(w); break;
                        case 0x01: RunBatch(msg, w); break;
                        case 0x03: RunRpc(msg, w); break;
                        case 0x06: WriteDone(w, 0x20, 0, 0); break; // attention: acknowledge
                        default: WriteError(w, "Unsupported TDS message type 0x" + type.ToString("X2")); break;
                    }
                    Send(stream, ((MemoryStream)w.BaseStream).ToArray());
                }
            }
            catch (Exception) { } // connection dropped or listener disposed
            finally
            {
                client.Close();
                lock (clients) clients.Remove(client);
            }
        }

        // ---- packets ----

        static byte[] ReadMessage(Stream s, out int type)
        {
            var msg = new MemoryStream();
            var header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFull(s, header, 8)) return null;
                type = header[0];
                var body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFull(s, body, body.Length)) return null;
                msg.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return msg.ToArray();
            }
        }

        static bool ReadFull(Stream s, byte[] buf, int count)
        {
            for (int n = 0, got; n < count; n += got)
                if ((got = s.Read(buf, n, count - n)) <= 0) return false;
            return true;
        }

        static void Send(Stream s, byte[] data)
        {
            int pos = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(PacketSize - 8, data.Length - pos);
                var p = new byte[n + 8];
                p[0] = 0x04; // tabular result
                p[1] = (byte)(pos + n == data.Length ? 0x01 : 0x00);
                p[2] = (byte)((n + 8) >> 8);
                p[3] = (byte)(n + 8);
                p[6] = id++;
                Buffer.BlockCopy(data, pos, p, 8, n);
                s.Write(p, 0, p.Length);
                pos += n;
            } while (pos < data.Length);
        }

        // ---- login ----

        static void WritePrelogin(BinaryWriter w)
        {
            // option token, offset (big-endian), length (big-endian); data follows the 0xFF terminator
            byte[] tokens = { 0x00, 0x01, 0x02, 0x03, 0x04 };
            int[] lengths = { 6, 1, 1, 4, 1 };
            int offset = tokens.Length * 5 + 1;
            for (int i = 0; i < tokens.Length; i++)
            {
                w.Write(tokens[i]);
                w.Write(new[] { (byte)(offset >> 8), (byte)offset, (byte)0, (byte)lengths[i] });
                offset += lengths[i];
            }
            w.Write((byte)0xFF);
            w.Write(new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }); // VERSION 15.0.2000
            w.Write((byte)0x02);                             // ENCRYPTION: not supported
            w.Write((byte)0x00);                             // INSTOPT
            w.Write(0);                                      // THREADID
            w.Write((byte)0x00);                             // MARS off
        }

        static void WriteLoginAck(BinaryWriter w)
        {
            const string name = "TDS stand-in";
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + name.Length * 2 + 4));
            w.Write((byte)1);                                   // interface: SQL
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });     // TDS 7.4
            WriteBVarChar(w, name);
            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });          // program version
            w.Write((byte)0xE3);                                // ENVCHANGE 7: SQL collation (the client needs it)
            w.Write((ushort)(1 + 1 + Collation.Length + 1));
            w.Write((byte)7);
            w.Write((byte)Collation.Length);
            w.Write(Collation);
            w.Write((byte)0);
            WriteDone(w, 0, 0, 0);
        }

        // ---- requests ----

        void RunBatch(byte[] msg, BinaryWriter w)
        {
            int start = BitConverter.ToInt32(msg, 0); // skip ALL_HEADERS
            Execute(Encoding.Unicode.GetString(msg, start, msg.Length - start), new List<KeyValuePair<string, object>>(), w);
        }

        void RunRpc(byte[] msg, BinaryWriter w)
        {
            string sql;
            var r = new Reader(msg) { Pos = BitConverter.ToInt32(msg, 0) }; // skip ALL_HEADERS
            int nameLength = r.U16();
            string procName = nameLength == 0xFFFF ? null : r.Str(nameLength);
            int procId = procName == null ? r.U16() : 0;
            r.U16(); // option flags
            var pars = new List<KeyValuePair<string, object>>();
            try
            {
                while (r.Pos < msg.Length && msg[r.Pos] != 0xFF && msg[r.Pos] != 0x80)
                {
                    string name = r.Str(r.U8());
                    r.U8(); // status flags
                    pars.Add(new KeyValuePair<string, object>(name, ReadValue(r)));
                }
            }
            catch (Exception e) { WriteError(w, e.Message); return; }

            if (procName == null)
            {
                // Of the numbered system procedures only sp_executesql runs here; others, such as
                // sp_prepare, get an error, though SQL Server runs them.
                if (procId != 10 || pars.Count < 1) { WriteError(w, "Unsupported RPC procedure id " + procId); return; }
                sql = (string)pars[0].Value;                 // sp_executesql: @stmt, @params, values...
                pars.RemoveRange(0, Math.Min(2, pars.Count));
                Execute(sql, pars, w);
                return;
            }
            procName = procName.Replace("[", "").Replace("]", "");
            if (procName.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) procName = procName.Substring(4);
            lock (SqlLock)
            {
                using (var cmd = db.CreateCommand())
                {
                    cmd.CommandText = "SELECT spStatement FROM StoredProcedures WHERE spName = @name";
                    cmd.Parameters.Add(new SqliteParameter("@name", procName));
                    try { sql = cmd.ExecuteScalar() as string; }
                    catch (Exception e) { WriteError(w, e.Message); return; }
                }
                if (sql == null) WriteError(w, "Could not find stored procedure '" + procName + "'.");
                else Execute(sql, pars, w);
            }
        }

        static object ReadValue(Reader r)
        {
            byte type = r.U8();
            if (type == 0x26 || type == 0x68 || type == 0x6D || type == 0x6F) // INTN, BITN, FLTN, DATETIMN
            {
                r.U8(); // max length
                int n = r.U8();
                if (n == 0) return null;
                if (type == 0x26) return n == 1 ? r.U8() : n == 2 ? (short)r.U16() : n == 4 ? r.I32() : r.I64();
                if (type == 0x68) return r.U8() != 0;
                if (type == 0x6D) return n == 4 ? BitConverter.ToSingle(r.Bytes(4), 0) : BitConverter.ToDouble(r.Bytes(8), 0);
                DateTime d = n == 4 ? Epoch.AddDays(r.U16()).AddMinutes(r.U16())
                    : Epoch.AddDays(r.I32()).AddTicks(r.U32() * TimeSpan.TicksPerSecond / 300);
                return d.ToString(DateFormat, CultureInfo.InvariantCulture); // bound as the text the database stores
            }
            if (type == 0xE7 || type == 0xA7 || type == 0x63) // NVARCHAR, BIGVARCHR, NTEXT (@stmt over 4000 chars)
            {
                int max = type == 0x63 ? r.I32() : r.U16();
                r.Bytes(5); // collation
                byte[] data;
                if (type == 0x63) { int n = r.I32(); data = n == -1 ? null : r.Bytes(n); }
                else if (max == 0xFFFF) data = r.Plp();
                else { int n = r.U16(); data = n == 0xFFFF ? null : r.Bytes(n); }
                if (data == null) return null;
                return (type == 0xA7 ? Encoding.GetEncoding(28591) : Encoding.Unicode).GetString(data);
            }
            // Other parameter types, such as DECIMAL, UNIQUEIDENTIFIER or VARBINARY, end in an
            // error reply here, though SQL Server accepts them.
            throw new NotSupportedException("Unsupported parameter type 0x" + type.ToString("X2"));
        }

        // ---- running a statement ----

        void Execute(string sql, List<KeyValuePair<string, object>> pars, BinaryWriter w)
        {
            var result = new MemoryStream();
            lock (SqlLock)
            {
                try
                {
                    using (var cmd = db.CreateCommand())
                    {
                        // The text runs as SQLite SQL, so T-SQL that SQLite lacks, such as SELECT
                        // TOP or GETDATE(), gives an error instead of running as it would on SQL
                        // Server.
                        cmd.CommandText = sql;
                        foreach (var p in pars)
                            cmd.Parameters.Add(new SqliteParameter(p.Key, p.Value ?? DBNull.Value));
                        using (var rd = cmd.ExecuteReader())
                        {
                            var rw = new BinaryWriter(result, Encoding.Unicode);
                            int rows = rd.FieldCount > 0 ? WriteResultSet(rd, rw) : -1;
                            // Only the first result's rows reach the client; later statements of
                            // the batch still run, but their rows are dropped, where SQL Server
                            // sends a result set for each.
                            while (rd.NextResult()) { } // run the remaining statements of the batch
                            if (rows >= 0) WriteDone(rw, 0x10, 0xC1, rows);
                            else WriteDone(rw, 0x10, 0, Math.Max(0, rd.RecordsAffected));
                        }
                    }
                }
                catch (Exception e) { WriteError(w, e.Message); return; }
            }
            result.WriteTo(w.BaseStream);
        }

        // kinds: 'i' INTN 4, 'l' INTN 8, 'f' FLTN 8, 'd' DATETIMN 8, 's' NVARCHAR(4000)
        static int WriteResultSet(SqliteDataReader rd, BinaryWriter w)
        {
            int n = rd.FieldCount;
            var kinds = new char[n];
            for (int i = 0; i < n; i++)
            {
                string decl = (rd.GetDataTypeName(i) ?? "").ToUpperInvariant();
                kinds[i] = decl == "" ? '?' : decl.Contains("DATE") ? 'd' : decl.Contains("INT") || decl.Contains("BIT") ? 'i'
                    : decl.Contains("REAL") || decl.Contains("FLOA") || decl.Contains("DOUB") ? 'f' : 's';
            }
            var rows = new List<object[]>();
            while (rd.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++)
                    row[i] = rd.IsDBNull(i) ? null : kinds[i] == 'i' ? rd.GetInt64(i) : kinds[i] == 'f' ? rd.GetDouble(i) : rd.GetValue(i);
                rows.Add(row);
            }
            for (int i = 0; i < n; i++)
            {
                if (kinds[i] == '?') // no declared type: decide from the values
                {
                    bool ints = true, nums = true;
                    foreach (var row in rows)
                        if (row[i] != null)
                        {
                            ints &= row[i] is long || row[i] is int;
                            nums &= row[i] is long || row[i] is int || row[i] is double;
                        }
                    kinds[i] = ints && nums ? 'i' : nums ? 'f' : 's';
                }
                if (kinds[i] == 'i')
                    foreach (var row in rows)
                        if (row[i] != null && (Convert.ToInt64(row[i]) > int.MaxValue || Convert.ToInt64(row[i]) < int.MinValue)) kinds[i] = 'l';
            }

            // Column types follow SQLite's declared types or the values, not the table definition
            // as on SQL Server: each column is sent as nullable and as a 4- or 8-byte integer,
            // float, datetime or NVARCHAR(4000), so a DECIMAL column, for one, arrives as text.
            w.Write((byte)0x81); // COLMETADATA
            w.Write((ushort)n);
            for (int i = 0; i < n; i++)
            {
                w.Write(0u);            // user type
                w.Write((ushort)0x0001); // flags: nullable
                switch (kinds[i])
                {
                    case 'i': w.Write((byte)0x26); w.Write((byte)4); break;
                    case 'l': w.Write((byte)0x26); w.Write((byte)8); break;
                    case 'f': w.Write((byte)0x6D); w.Write((byte)8); break;
                    case 'd': w.Write((byte)0x6F); w.Write((byte)8); break;
                    default: w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation); break;
                }
                string name = rd.GetName(i);
                WriteBVarChar(w, name.Length > 128 ? name.Substring(0, 128) : name);
            }
            foreach (var row in rows)
            {
                w.Write((byte)0xD1); // ROW
                for (int i = 0; i < n; i++)
                {
                    object v = row[i];
                    if (kinds[i] == 's')
                    {
                        string s = v == null ? null : v is DateTime ? ((DateTime)v).ToString(DateFormat, CultureInfo.InvariantCulture)
                            : Convert.ToString(v, CultureInfo.InvariantCulture);
                        w.Write((ushort)(s == null ? 0xFFFF : s.Length * 2)); // 0xFFFF = NULL
                        if (s != null) w.Write(Encoding.Unicode.GetBytes(s));
                    }
                    else if (v == null) w.Write((byte)0); // length 0 = NULL
                    else if (kinds[i] == 'i') { w.Write((byte)4); w.Write(Convert.ToInt32(v)); }
                    else if (kinds[i] == 'l') { w.Write((byte)8); w.Write(Convert.ToInt64(v)); }
                    else if (kinds[i] == 'f') { w.Write((byte)8); w.Write(Convert.ToDouble(v)); }
                    else
                    {
                        var d = v is DateTime ? (DateTime)v : DateTime.Parse(v.ToString(), CultureInfo.InvariantCulture);
                        w.Write((byte)8);
                        w.Write((d.Date - Epoch).Days);
                        w.Write((uint)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                    }
                }
            }
            return rows.Count;
        }

        // ---- tokens ----

        static void WriteDone(BinaryWriter w, ushort status, ushort curCmd, long count)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write(curCmd);
            w.Write(count);
        }

        static void WriteError(BinaryWriter w, string message)
        {
            const string server = "sqlite";
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            w.Write(50000);     // error number
            w.Write((byte)1);   // state
            w.Write((byte)16);  // class (severity): makes the client throw SqlException
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            WriteBVarChar(w, server);
            WriteBVarChar(w, "");
            w.Write(1);         // line number
            WriteDone(w, 0x02, 0, 0);
        }

        static void WriteBVarChar(BinaryWriter w, string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        class Reader
        {
            readonly byte[] buf;
            public int Pos;
            public Reader(byte[] b) { buf = b; }
            public byte[] Bytes(int n) { var r = new byte[n]; Buffer.BlockCopy(buf, Pos, r, 0, n); Pos += n; return r; }
            public byte U8() { return buf[Pos++]; }
            public int U16() { Pos += 2; return BitConverter.ToUInt16(buf, Pos - 2); }
            public int I32() { Pos += 4; return BitConverter.ToInt32(buf, Pos - 4); }
            public uint U32() { Pos += 4; return BitConverter.ToUInt32(buf, Pos - 4); }
            public long I64() { Pos += 8; return BitConverter.ToInt64(buf, Pos - 8); }
            public string Str(int chars) { return Encoding.Unicode.GetString(Bytes(chars * 2)); }

            public byte[] Plp() // PLP: 8-byte total length (all ones = NULL), then chunks ended by a 0 length
            {
                if (I64() == -1) return null;
                var ms = new MemoryStream();
                for (uint n; (n = U32()) != 0; ) ms.Write(Bytes((int)n), 0, (int)n);
                return ms.ToArray();
            }
        }
    }
}
