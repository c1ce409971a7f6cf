// Stand-in for Microsoft SQL Server, which does not run on these machines.
// It speaks the part of TDS 7.4 that System.Data.SqlClient uses here (PRELOGIN without
// encryption, LOGIN7 with a SQL login, SQL batches and sp_executesql calls) on 127.0.0.1,
// and runs the T-SQL that the program sends on one SQLite file per catalog; a new catalog
// gets its tables from the schema file.
// Usage: SqlServer [port, 1433] [folder, data] [schema file, schema.sql]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Server
    {
        static string m_sFolder = "data";
        static string m_sSchema = "schema.sql";
        static Dictionary<string, SqliteConnection> m_dbs = new Dictionary<string, SqliteConnection>(StringComparer.OrdinalIgnoreCase);

        static void Main(string[] args)
        {
            int iPort = args.Length > 0 ? int.Parse(args[0]) : 1433;
            if (args.Length > 1) m_sFolder = args[1];
            if (args.Length > 2) m_sSchema = args[2];
            Directory.CreateDirectory(m_sFolder);

            // It listens on the loopback address only, so unlike SQL Server, no other machine can
            // connect.
            TcpListener listener = new TcpListener(IPAddress.Loopback, iPort);
            listener.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + iPort + ", catalogs in " + Path.GetFullPath(m_sFolder));
            while (true)
            {
                Session session = new Session(listener.AcceptTcpClient().GetStream());
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }

        // one SQLite connection per catalog, shared by all sessions; each batch locks it
        public static SqliteConnection Open(string sCatalog)
        {
            lock (m_dbs)
            {
                SqliteConnection db;
                if (!m_dbs.TryGetValue(sCatalog, out db))
                {
                    string sFile = Path.Combine(m_sFolder, sCatalog + ".db");
                    // A catalog with no file is created on first use and gets its tables from the
                    // schema file, unlike SQL Server, which refuses a login to a database that
                    // does not exist.
                    bool bNew = !File.Exists(sFile);
                    db = new SqliteConnection("Data Source=" + sFile);
                    db.Open();
                    if (bNew)
                    {
                        string sErr = new Batch(db, new Tds(), 0xFD, File.ReadAllText(m_sSchema), null).Run();
                        if (sErr != null)
                        {
                            Console.WriteLine("schema failed on " + sCatalog + ": " + sErr);
                        }
                    }
                    m_dbs[sCatalog] = db;
                }
                return db;
            }
        }
    }

    // one client connection: a request is read whole, and its reply is sent whole
    class Session
    {
        Stream m_stream;
        SqliteConnection m_db;

        // VERSION 11.0.3128, ENCRYPTION not supported (so nothing is encrypted), INSTOPT
        static readonly byte[] s_prelogin = { 0, 0, 16, 0, 6, 1, 0, 22, 0, 1, 2, 0, 23, 0, 1, 0xFF, 11, 0, 0x0C, 0x38, 0, 0, 2, 0 };

        public Session(Stream stream)
        {
            m_stream = stream;
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] msg;
                while ((msg = Read(out type)) != null)
                {
                    Tds tds = new Tds();
                    if (type == 0x12)
                    {
                        tds.Write(s_prelogin);
                    }
                    else if (type == 0x10)
                    {
                        Login(tds, msg);
                    }
                    else if (type == 0x01 || type == 0x03)
                    {
                        // both start with ALL_HEADERS, whose first field is its length
                        int pos = BitConverter.ToInt32(msg, 0);
                        bool bBatch = type == 0x01;
                        string sErr;
                        try
                        {
                            Dictionary<string, object> parameters = null;
                            string sSql = bBatch ? Encoding.Unicode.GetString(msg, pos, msg.Length - pos) : Rpc(msg, pos, out parameters);
                            sErr = sSql == null ? "only sp_executesql is served" : new Batch(m_db, tds, (byte)(bBatch ? 0xFD : 0xFF), sSql, parameters).Run();
                        }
                        catch (NotSupportedException e)
                        {
                            // a parameter type that is not served
                            sErr = e.Message;
                        }
                        if (sErr != null)
                        {
                            tds.Error(sErr);
                        }
                        tds.Done((byte)(bBatch ? 0xFD : 0xFE), sErr == null ? 0 : 2, 0);
                    }
                    else if (type == 0x06)
                    {
                        // attention: acknowledge it
                        tds.Done(0xFD, 0x20, 0);
                    }
                    else
                    {
                        tds.Error("request type " + type + " is not served");
                        tds.Done(0xFD, 2, 0);
                    }
                    tds.Send(m_stream);
                }
            }
            catch (IOException)
            {
            }
            m_stream.Close();
        }

        byte[] Read(out byte type)
        {
            MemoryStream msg = new MemoryStream();
            byte[] head = new byte[8];
            type = 0;
            try
            {
                do
                {
                    m_stream.ReadExactly(head);
                    type = head[0];
                    byte[] body = new byte[(head[2] << 8 | head[3]) - 8];
                    m_stream.ReadExactly(body);
                    msg.Write(body);
                } while ((head[1] & 1) == 0);
            }
            catch (EndOfStreamException)
            {
                return null;
            }
            return msg.ToArray();
        }

        void Login(Tds tds, byte[] msg)
        {
            // LOGIN7: the database name's offset and length stand at 68 and 70
            string sCatalog = Encoding.Unicode.GetString(msg, BitConverter.ToUInt16(msg, 68), 2 * BitConverter.ToUInt16(msg, 70));
            // The user name and password in LOGIN7 are never read, so every login succeeds, unlike
            // SQL Server, which checks them. An empty database name gives master here, where SQL
            // Server uses the login's default database.
            if (sCatalog == "")
            {
                sCatalog = "master";
            }
            m_db = Server.Open(sCatalog);
            tds.EnvChange(1, sCatalog);
            tds.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
            tds.Write(Tds.s_collation);
            tds.Write((byte)0);
            string sProgram = "SQL Server stand-in";
            tds.Write((byte)0xAD);
            tds.Write((ushort)(10 + 2 * sProgram.Length));
            tds.Write(new byte[] { 1, 0x74, 0, 0, 4 });
            tds.BVarchar(sProgram);
            tds.Write(new byte[] { 11, 0, 0x0C, 0x38 });
            tds.EnvChange(4, "4096");
            tds.Done(0xFD, 0, 0);
        }

        // sp_executesql: the statement, the declarations, then the values by name
        static string Rpc(byte[] m, int pos, out Dictionary<string, object> parameters)
        {
            parameters = new Dictionary<string, object>();
            if (BitConverter.ToUInt16(m, pos) != 0xFFFF || BitConverter.ToUInt16(m, pos + 2) != 10)
            {
                return null;
            }
            pos += 6;
            List<object> values = new List<object>();
            while (pos < m.Length)
            {
                string sName = Encoding.Unicode.GetString(m, pos + 1, 2 * m[pos]);
                pos += 2 + 2 * m[pos];
                object v = Value(m, ref pos);
                values.Add(v);
                if (values.Count > 2)
                {
                    parameters[sName] = v;
                }
            }
            return (string)values[0];
        }

        static object Value(byte[] m, ref int pos)
        {
            byte type = m[pos];
            if (type == 0x26 || type == 0x6D || type == 0x68)
            {
                // INTN, FLTN, BITN: a length byte, then the value
                int n = m[pos + 2];
                pos += 3 + n;
                if (n == 0) return null;
                if (type == 0x6D) return n == 8 ? BitConverter.ToDouble(m, pos - n) : BitConverter.ToSingle(m, pos - n);
                return n == 8 ? BitConverter.ToInt64(m, pos - n) : n == 4 ? BitConverter.ToInt32(m, pos - n) : n == 2 ? BitConverter.ToInt16(m, pos - n) : m[pos - 1];
            }
            bool bText = type == 0x63 || type == 0x23;
            if (type != 0xE7 && type != 0xA7 && !bText)
            {
                // Parameters of any other type, such as datetime or decimal, are refused here,
                // although SQL Server accepts them.
                throw new NotSupportedException("parameter type " + type + " is not served");
            }
            // NVARCHAR, VARCHAR, NTEXT (a long statement) or TEXT: max length and collation;
            // nvarchar(max) comes in chunks
            bool bMax = !bText && BitConverter.ToUInt16(m, pos + 1) == 0xFFFF;
            pos += bText ? 10 : 8;
            MemoryStream data = new MemoryStream();
            if (bText)
            {
                int n = BitConverter.ToInt32(m, pos);
                if (n == -1) return null;
                data.Write(m, pos + 4, n);
                pos += 4 + n;
            }
            else if (bMax)
            {
                if (BitConverter.ToInt64(m, pos) == -1) return null;
                pos += 8;
                for (int n; (n = BitConverter.ToInt32(m, pos)) != 0; pos += 4 + n)
                {
                    data.Write(m, pos + 4, n);
                }
                pos += 4;
            }
            else
            {
                int n = BitConverter.ToUInt16(m, pos);
                if (n == 0xFFFF) return null;
                data.Write(m, pos + 2, n);
                pos += 2 + n;
            }
            return (type == 0xE7 || type == 0x63 ? Encoding.Unicode : Encoding.Latin1).GetString(data.ToArray());
        }
    }

    // the tokens of one reply, little-endian as TDS has them
    class Tds : BinaryWriter
    {
        // SQL_Latin1_General_CP1_CI_AS
        public static readonly byte[] s_collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public Tds() : base(new MemoryStream())
        {
        }

        public void BVarchar(string s)
        {
            Write((byte)s.Length);
            Write(Encoding.Unicode.GetBytes(s));
        }

        public void EnvChange(byte type, string sNew)
        {
            Write((byte)0xE3);
            Write((ushort)(3 + 2 * sNew.Length));
            Write(type);
            BVarchar(sNew);
            Write((byte)0);
        }

        public void Done(byte token, int status, long count)
        {
            Write(token);
            Write((ushort)status);
            Write((ushort)0);
            Write(count);
        }

        public void Error(string sMsg)
        {
            if (sMsg.Length > 4000) sMsg = sMsg.Substring(0, 4000);
            Write((byte)0xAA);
            Write((ushort)(14 + 2 * sMsg.Length));
            // Every error goes out with the same fixed number and severity, whatever failed,
            // unlike SQL Server, whose error numbers tell errors apart.
            Write(50000);
            Write(new byte[] { 1, 16 });
            Write((ushort)sMsg.Length);
            Write(Encoding.Unicode.GetBytes(sMsg));
            Write(new byte[] { 0, 0 });
            Write(1);
        }

        public void Send(Stream s)
        {
            byte[] data = ((MemoryStream)BaseStream).ToArray();
            int pos = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(4088, data.Length - pos);
                byte[] packet = new byte[n + 8];
                packet[0] = 4;
                packet[1] = (byte)(pos + n == data.Length ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[6] = id++;
                Array.Copy(data, pos, packet, 8, n);
                s.Write(packet);
                pos += n;
            } while (pos < data.Length);
        }
    }

    // one T-SQL batch run on SQLite: statements without semicolons, IF [NOT] EXISTS with ELSE,
    // BEGIN ... END, BEGIN TRANSACTION ... COMMIT
    class Batch
    {
        static readonly Regex s_token = new Regex(@"--[^\n]*|/\*.*?\*/|'(?:[^']|'')*'|\[[^\]]*\]|[\w@#$.]+|\S", RegexOptions.Singleline);
        static readonly string[] s_starts = { "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "IF", "ELSE", "BEGIN", "END", "SET", "COMMIT" };

        SqliteConnection m_db;
        Tds m_tds;
        byte m_done;
        string m_sSql;
        Dictionary<string, object> m_params;
        List<Match> m_tokens = new List<Match>();
        List<int> m_depth = new List<int>();
        int m_pos = 0;
        bool m_bTran = false;

        public Batch(SqliteConnection db, Tds tds, byte done, string sSql, Dictionary<string, object> parameters)
        {
            m_db = db;
            m_tds = tds;
            m_done = done;
            m_sSql = sSql;
            m_params = parameters;
            int depth = 0;
            foreach (Match t in s_token.Matches(sSql))
            {
                if (t.Value.StartsWith("--") || t.Value.StartsWith("/*")) continue;
                if (t.Value == ")") depth--;
                m_tokens.Add(t);
                m_depth.Add(depth);
                if (t.Value == "(") depth++;
            }
        }

        // null when every statement ran, else why one failed
        public string Run()
        {
            lock (m_db)
            {
                try
                {
                    while (m_pos < m_tokens.Count)
                    {
                        Statement(true);
                    }
                    return null;
                }
                catch (Exception e)
                {
                    // The first failing statement ends the whole batch, and its message becomes
                    // the error, unlike SQL Server, where many errors end only the failing
                    // statement and the batch goes on.
                    return e.Message;
                }
                finally
                {
                    // A transaction still open at the end of the batch is rolled back here,
                    // whereas SQL Server keeps it open in the session until a COMMIT or ROLLBACK.
                    if (m_bTran)
                    {
                        Command("ROLLBACK").ExecuteNonQuery();
                    }
                }
            }
        }

        string Word(int i)
        {
            return i < m_tokens.Count ? m_tokens[i].Value.ToUpperInvariant() : "";
        }

        bool IsStart(int i)
        {
            return m_depth[i] == 0 && Array.IndexOf(s_starts, Word(i)) >= 0;
        }

        string Text(int from, int to)
        {
            int end = m_tokens[to - 1].Index + m_tokens[to - 1].Length;
            return m_sSql.Substring(m_tokens[from].Index, end - m_tokens[from].Index);
        }

        // moves to the next statement; an UPDATE keeps its own SET
        void SkipToStart(bool bSet)
        {
            for (; m_pos < m_tokens.Count; m_pos++)
            {
                if (IsStart(m_pos))
                {
                    if (!bSet || Word(m_pos) != "SET") break;
                    bSet = false;
                }
            }
        }

        void Statement(bool bRun)
        {
            string w = Word(m_pos);
            int start = m_pos++;
            if (w == "IF")
            {
                SkipToStart(false);
                bool bCond = bRun && (long)Command("SELECT CASE WHEN " + Text(start + 1, m_pos) + " THEN 1 ELSE 0 END").ExecuteScalar() == 1;
                Statement(bCond);
                if (Word(m_pos) == "ELSE")
                {
                    m_pos++;
                    Statement(bRun && !bCond);
                }
            }
            else if (w == "BEGIN" && !Word(m_pos).StartsWith("TRAN"))
            {
                while (m_pos < m_tokens.Count && Word(m_pos) != "END")
                {
                    Statement(bRun);
                }
                m_pos++;
            }
            else
            {
                SkipToStart(w == "UPDATE");
                if (bRun)
                {
                    Exec(w, Text(start, m_pos));
                }
            }
        }

        void Exec(string w, string sSql)
        {
            if (w == "SET")
            {
                // IDENTITY_INSERT and DATEFORMAT: nothing to do on SQLite
                return;
            }
            if (w == "BEGIN" || w == "COMMIT")
            {
                m_bTran = w == "BEGIN";
                sSql = w;
            }
            SqliteCommand cmd = Command(sSql);
            if (w == "SELECT")
            {
                Result(cmd);
            }
            else
            {
                int n = cmd.ExecuteNonQuery();
                if (w == "INSERT" || w == "UPDATE" || w == "DELETE")
                {
                    m_tds.Done(m_done, 0x11, n);
                }
            }
        }

        SqliteCommand Command(string sSql)
        {
            SqliteCommand cmd = m_db.CreateCommand();
            cmd.CommandText = Translate(sSql);
            if (m_params != null)
            {
                foreach (KeyValuePair<string, object> p in m_params)
                {
                    cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                }
            }
            return cmd;
        }

        static string Translate(string sSql)
        {
            RegexOptions ic = RegexOptions.IgnoreCase;
            // Only CONVERT with style 20 to a sized varchar is rewritten. Any other T-SQL function
            // reaches SQLite unchanged and fails where SQLite has no such function.
            sSql = Regex.Replace(sSql, @"\bCONVERT\s*\(\s*n?varchar\s*\(\s*\d+\s*\)\s*,\s*([^,()]+?)\s*,\s*20\s*\)", "strftime('%Y-%m-%d %H:%M:%S', $1)", ic);
            // money and decimal keep their fractions: 23.00 / 2 is 11.5, as on SQL Server
            sSql = Regex.Replace(sSql, @"\b(money|decimal\s*\(\s*\d+\s*,\s*\d+\s*\))", "REAL", ic);
            sSql = Regex.Replace(sSql, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", ic);
            return Regex.Replace(sSql, @"\bINFORMATION_SCHEMA\.TABLES\b", "(SELECT name AS table_name FROM sqlite_master WHERE type = 'table')", ic);
        }

        // COLMETADATA, ROWs and DONE; a column is bigint or float when all its values are,
        // else nvarchar(max)
        void Result(SqliteCommand cmd)
        {
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                int n = r.FieldCount;
                List<object[]> rows = new List<object[]>();
                while (r.Read())
                {
                    object[] row = new object[n];
                    r.GetValues(row);
                    rows.Add(row);
                }
                char[] kinds = new char[n];
                m_tds.Write((byte)0x81);
                m_tds.Write((ushort)n);
                for (int i = 0; i < n; i++)
                {
                    // Column types come from the values returned, not from the table: an int
                    // column comes back as bigint, a money column as float, and a column that is
                    // NULL in every row as nvarchar(max), where SQL Server reports each declared
                    // type.
                    char k = ' ';
                    foreach (object[] row in rows)
                    {
                        if (row[i] is string || row[i] is byte[]) { k = 's'; break; }
                        if (row[i] is double) k = 'd';
                        else if (row[i] is long && k == ' ') k = 'l';
                    }
                    kinds[i] = k == ' ' ? 's' : k;
                    m_tds.Write(0u);
                    m_tds.Write((ushort)1);
                    m_tds.Write(kinds[i] == 'l' ? new byte[] { 0x26, 8 } : kinds[i] == 'd' ? new byte[] { 0x6D, 8 } : new byte[] { 0xE7, 0xFF, 0xFF });
                    if (kinds[i] == 's') m_tds.Write(Tds.s_collation);
                    m_tds.BVarchar(r.GetName(i));
                }
                foreach (object[] row in rows)
                {
                    m_tds.Write((byte)0xD1);
                    for (int i = 0; i < n; i++)
                    {
                        if (kinds[i] != 's')
                        {
                            m_tds.Write((byte)(row[i] is DBNull ? 0 : 8));
                            if (row[i] is DBNull) continue;
                            if (kinds[i] == 'l') m_tds.Write((long)row[i]);
                            else m_tds.Write(Convert.ToDouble(row[i]));
                        }
                        else if (row[i] is DBNull)
                        {
                            m_tds.Write(-1L);
                        }
                        else
                        {
                            byte[] b = Encoding.Unicode.GetBytes(Convert.ToString(row[i], CultureInfo.InvariantCulture));
                            m_tds.Write((long)b.Length);
                            if (b.Length > 0)
                            {
                                m_tds.Write(b.Length);
                                m_tds.Write(b);
                            }
                            m_tds.Write(0);
                        }
                    }
                }
                m_tds.Done(m_done, 0x11, rows.Count);
            }
        }
    }
}
