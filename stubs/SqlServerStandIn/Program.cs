// SqlServerStandIn: stands in for Microsoft SQL Server for the portal's System.Data.SqlClient calls
// (Mono 6.8 managed SqlClient, TDS 7.4, no TLS). It accepts any login, answers each RPC
// (stored procedure by name with named parameters) with `CALL <procedure>(...)` on MariaDB,
// and sends the result sets back as SQL Server would type them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using MySqlConnector;

namespace SqlServerStandIn;

sealed class Settings
{
    public string ListenAddress { get; set; } = "127.0.0.1";
    public int Port { get; set; } = 1433;
    public string ConnectionString { get; set; } = "";
    public bool LogCalls { get; set; } = true;
}

/// <summary>A declared procedure parameter (information_schema.PARAMETERS).</summary>
sealed record ProcParam(string Name, string DataType, long? MaxChars);
sealed record ProcInfo(string Name, List<ProcParam> Params, bool NoCountOff);

static class Program
{
    public static Settings Config;
    public static string MariaDb;
    static int nextSpid = 51;

    static int Main(string[] args)
    {
        string path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "settings.json");
        Config = JsonSerializer.Deserialize<Settings>(File.ReadAllText(path),
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip });
        var csb = new MySqlConnectionStringBuilder(Config.ConnectionString) { AllowUserVariables = true };
        string lower = Config.ConnectionString.ToLowerInvariant();
        if (!lower.Contains("guidformat")) csb.GuidFormat = MySqlGuidFormat.None;          // CHAR(36) stays a string
        if (!lower.Contains("convertzerodatetime")) csb.ConvertZeroDateTime = true;
        MariaDb = csb.ConnectionString;

        var listener = new TcpListener(IPAddress.Parse(Config.ListenAddress), Config.Port);
        listener.Start();
        Log($"SQL Server stand-in listening on {Config.ListenAddress}:{Config.Port}, MariaDB {csb.Server}:{csb.Port}/{csb.Database}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            int spid = Interlocked.Increment(ref nextSpid);
            new Thread(() => new Session(client, spid).Run()) { IsBackground = true }.Start();
        }
    }

    public static void Log(string s) => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {s}");
}

sealed class Session
{
    const string ServerName = "SqlServerStandIn";
    static readonly ConcurrentDictionary<string, ProcInfo> Procs = new(StringComparer.OrdinalIgnoreCase);

    readonly TcpClient client; readonly NetworkStream net; readonly int spid;
    int packetSize = 4096;
    MySqlConnection db;

    public Session(TcpClient c, int spid) { client = c; net = c.GetStream(); this.spid = spid; }

    public void Run()
    {
        try
        {
            for (TdsMessage m; (m = Tds.ReadMessage(net)) != null;)
            {
                if (m.Reset) ResetState();
                var w = new TdsWriter();
                switch (m.Type)
                {
                    case 0x12: PreLogin(w); break;
                    case 0x10: Login(m.Payload, w); break;
                    case 0x03: Rpc(m.Payload, w); break;
                    // SQL Server also runs SQL batches and attention requests; here any packet
                    // type other than pre-login, login and RPC gets error 50000 and a DONE with
                    // the error bit.
                    default:
                        Error(w, 50000, 16, $"TDS packet type 0x{m.Type:X2} is not supported by the stand-in");
                        w.Done(0xFD, 0x02, 0, 0); break;
                }
                Tds.WriteMessage(net, w.ToArray(), packetSize);
            }
        }
        catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
        catch (Exception e) { Program.Log($"[{spid}] connection dropped: {e}"); }
        finally { DropDb(); client.Close(); }
    }

    void ResetState() { DropDb(); }    // a pooled SqlClient connection reused: start on a fresh MariaDB connection

    void DropDb() { try { db?.Dispose(); } catch { } db = null; }

    MySqlConnection Db()
    {
        if (db != null && db.State == ConnectionState.Open) return db;
        DropDb();
        var c = new MySqlConnection(Program.MariaDb);
        c.Open();
        return db = c;
    }

    static void Error(TdsWriter w, int number, int cls, string text, string proc = "") =>
        w.Message(0xAA, number, 1, cls, text, ServerName, proc, 1);

    // ---- connect ----

    static void PreLogin(TdsWriter w)
    {
        // option table: VERSION @16 len 6, ENCRYPTION @22 len 1 (NOT_SUP), MARS @23 len 1 (off), FF
        w.Bytes(new byte[] { 0x00, 0x00, 0x10, 0x00, 0x06, 0x01, 0x00, 0x16, 0x00, 0x01, 0x04, 0x00, 0x17, 0x00, 0x01, 0xFF,
                             0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02, 0x00 });
    }

    void Login(byte[] p, TdsWriter w)
    {
        var r = new TdsReader(p);
        string Field(int at) { r.Position = at; int off = r.U16(), len = r.U16(); r.Position = off; return r.Unicode(len); }
        r.Position = 8;
        int requested = (int)r.U32();
        string user = Field(40), app = Field(48), database = Field(68);
        if (database == "") database = "master";
        // SQL Server switches to the named database; here the name is only echoed back, and every
        // call runs in the database of the MariaDB connection string.
        w.EnvChange(1, database, "master");
        w.EnvChangeBytes(7, Tds.Collation, Array.Empty<byte>());
        int size = Math.Clamp(requested == 0 ? 4096 : requested, 512, 32767);
        w.EnvChange(4, size.ToString(CultureInfo.InvariantCulture), "4096");
        w.LoginAck();
        w.Done(0xFD, 0, 0, 0);
        packetSize = size;
        if (Program.Config.LogCalls) Program.Log($"[{spid}] login user={user} db={database} app={app}");
    }

    // ---- RPC → CALL ----

    void Rpc(byte[] p, TdsWriter w)
    {
        string procName = "?";
        var started = DateTime.UtcNow;
        try
        {
            var r = new TdsReader(p);
            r.Position = (int)r.U32();                              // skip ALL_HEADERS
            procName = CleanName(r.UsVarChar());
            r.U16();                                                // option flags
            var args = new List<(string Name, object Value)>();
            while (!r.AtEnd)
            {
                string name = r.BVarChar();
                // SQL Server returns output parameters as RETURNVALUE tokens; this status byte is
                // read and dropped, so no output values are sent back.
                r.U8();                                             // status (by-ref / default)
                args.Add((name.TrimStart('@').Trim(), r.TypedValue()));
            }
            var info = Lookup(procName)
                ?? throw new StandInError(2812, $"Could not find stored procedure '{procName}'.");
            foreach (var a in args)
                if (info.Params.FindIndex(dp => Matches(dp, a.Name)) < 0)
                    throw new StandInError(8145, $"@{a.Name} is not a parameter for procedure {info.Name}.");
            long rows = Call(info, args, w);
            // SQL Server sends a row count per statement unless NOCOUNT is on; here one count of
            // MariaDB's affected rows is sent, and only for procedures whose comment is exactly
            // NOCOUNT OFF.
            if (info.NoCountOff && rows >= 0) w.Done(0xFF, 0x11, 0xC5, rows);
            // The return status is always 0, unlike SQL Server, which sends the procedure's RETURN
            // value.
            w.ReturnStatus(0);
            w.Done(0xFE, 0, 0xE0, 0);
            if (Program.Config.LogCalls)
                Program.Log($"[{spid}] {info.Name}({string.Join(", ", args.Select(a => "@" + a.Name))}) ok {(DateTime.UtcNow - started).TotalMilliseconds:F0} ms");
        }
        catch (Exception e) when (e is MySqlException || e is StandInError || e is NotSupportedException
                                  || e is InvalidDataException || e is InvalidCastException)
        {
            // MariaDB errors keep MariaDB's message but all get number 50000, not the SQL Server
            // number a client might test for.
            int number = e is StandInError s ? s.Number : 50000;
            if (e is MySqlException && db != null && db.State != ConnectionState.Open) DropDb();
            Error(w, number, 16, e.Message, procName);
            w.Done(0xFE, 0x02, 0xE0, 0);
            Program.Log($"[{spid}] {procName}: error {number}: {e.Message}");
        }
    }

    static string CleanName(string raw)
    {
        string s = raw.Trim();
        s = s[(s.LastIndexOf('.') + 1)..];                     // drop database/schema parts
        return s.Trim().Trim('[', ']', '`', '"').Trim();
    }

    ProcInfo Lookup(string name)
    {
        if (Procs.TryGetValue(name, out var cached)) return cached;
        string routine, comment;
        using (var cmd = new MySqlCommand("SELECT ROUTINE_NAME, ROUTINE_COMMENT FROM information_schema.ROUTINES " +
            "WHERE ROUTINE_SCHEMA = DATABASE() AND ROUTINE_NAME = @n AND ROUTINE_TYPE = 'PROCEDURE'", Db()))
        {
            cmd.Parameters.AddWithValue("@n", name);
            using var rd = cmd.ExecuteReader();
            if (!rd.Read()) return null;                            // misses are not cached
            routine = rd.GetString(0); comment = rd.IsDBNull(1) ? "" : rd.GetString(1);
        }
        var list = new List<ProcParam>();
        using (var cmd = new MySqlCommand("SELECT PARAMETER_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH " +
            "FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @n AND ROUTINE_TYPE = 'PROCEDURE' " +
            "ORDER BY ORDINAL_POSITION", Db()))
        {
            cmd.Parameters.AddWithValue("@n", routine);
            using var rd = cmd.ExecuteReader();
            while (rd.Read())
                list.Add(new ProcParam(rd.GetString(0), rd.GetString(1).ToLowerInvariant(),
                    rd.IsDBNull(2) ? null : Convert.ToInt64(rd.GetValue(2))));
        }
        var info = new ProcInfo(routine, list, comment.Trim() == "NOCOUNT OFF");
        // Definitions stay cached for the life of the process, so a procedure altered in MariaDB
        // keeps its old parameter list here, whereas SQL Server uses the current definition.
        Procs[name] = info;
        return info;
    }

    /// <summary>A caller's @Name (without @) names the declared p_Name, or Name itself.</summary>
    static bool Matches(ProcParam dp, string name) =>
        name.Equals(dp.Name, StringComparison.OrdinalIgnoreCase)
        || (dp.Name.StartsWith("p_", StringComparison.OrdinalIgnoreCase) && name.Equals(dp.Name[2..], StringComparison.OrdinalIgnoreCase));

    /// <summary>Runs CALL, writes every result set; returns MariaDB's affected-row count.</summary>
    long Call(ProcInfo info, List<(string Name, object Value)> args, TdsWriter w)
    {
        var cmd = new MySqlCommand { Connection = Db() };
        var sql = new StringBuilder("CALL `").Append(info.Name.Replace("`", "``")).Append("`(");
        for (int i = 0; i < info.Params.Count; i++)
        {
            var dp = info.Params[i];
            if (i > 0) sql.Append(", ");
            int found = args.FindIndex(a => Matches(dp, a.Name));
            // A declared parameter the caller omits is passed as NULL, whereas SQL Server raises
            // error 201 unless the parameter has a default.
            object value = found < 0 ? DBNull.Value : Coerce(args[found].Value, dp);
            sql.Append("@standin_p").Append(i);
            cmd.Parameters.AddWithValue("@standin_p" + i, value);
        }
        cmd.CommandText = sql.Append(')').ToString();
        using (cmd)
        using (var rd = cmd.ExecuteReader())
        {
            do
            {
                if (rd.FieldCount == 0) continue;
                var schema = rd.GetColumnSchema();
                var rows = new List<object[]>();
                while (rd.Read())
                {
                    var row = new object[rd.FieldCount];
                    rd.GetValues(row);
                    rows.Add(row);
                }
                var cols = ResultColumns.Build(schema, rows);
                ResultColumns.WriteMetadata(w, cols);
                foreach (var row in rows) ResultColumns.WriteRow(w, cols, row);
                w.Done(0xFF, 0x11, 0xC1, rows.Count);
            } while (rd.NextResult());
            return rd.RecordsAffected;
        }
    }

    /// <summary>SQL Server's implicit conversions of a string argument to the declared parameter type.</summary>
    static object Coerce(object v, ProcParam p)
    {
        if (v is not string s) return v;
        string t = s.Trim();
        switch (p.DataType)
        {
            case "tinyint":                                         // BOOLEAN
                if (t == "" || t == "0" || t.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
                if (t == "1" || t.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
                throw new StandInError(245, $"Conversion failed when converting the nvarchar value '{s}' to data type bit.");
            case "int":
                if (t == "") return 0;
                if (long.TryParse(t, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long l)) return l;
                throw new StandInError(245, $"Conversion failed when converting the nvarchar value '{s}' to data type int.");
            case "decimal":
                if (decimal.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal d)) return d;
                throw new StandInError(8114, "Error converting data type nvarchar to numeric.");
            case "date": case "datetime":
                if (t == "") return Tds.Epoch1900;
                if (DateTime.TryParse(t, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out var dt))
                    return dt.Date == DateTime.MinValue ? Tds.Epoch1900 + dt.TimeOfDay : dt;
                throw new StandInError(241, "Conversion failed when converting date and/or time from character string.");
            default:
                return p.MaxChars is long max && max > 0 && s.Length > max ? s[..(int)max] : s;   // nvarchar(n) truncates
        }
    }
}

sealed class StandInError : Exception
{
    public int Number { get; }
    public StandInError(int number, string message) : base(message) { Number = number; }
}
