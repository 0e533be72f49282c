// TDS 7.4 wire helpers for the SQL Server stand-in (see Program.cs): packet framing,
// a reader for request payloads (incl. RPC parameter values) and a writer for response tokens.
// Integers little-endian unless noted, text UTF-16LE.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Frames, parses and builds TDS traffic for a server that speaks the protocol. ReadMessage joins
/// packets until the end-of-message bit and keeps the first packet's type and reset flag. TdsReader
/// walks a request payload, TdsWriter and ResultColumns assemble the response tokens, and
/// WriteMessage splits the finished payload into packets. ResultColumns.Build has to see all rows
/// before WriteMetadata and WriteRow run, because column sizes, integer width and decimal precision
/// are taken from the values.
/// </summary>
sealed record TdsMessage(byte Type, bool Reset, byte[] Payload);

static class Tds
{
    // SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, sort id 0x34.
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    public static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);

    /// <summary>Reads one whole message (all packets up to EOM). Null on EOF.</summary>
    public static TdsMessage ReadMessage(Stream s)
    {
        var body = new MemoryStream();
        var header = new byte[8];
        byte type = 0; bool reset = false, first = true;
        while (true)
        {
            if (!ReadExact(s, header, 8)) return null;
            int len = header[2] << 8 | header[3];
            if (len < 8) throw new InvalidDataException("bad TDS packet length " + len);
            var data = new byte[len - 8];
            if (!ReadExact(s, data, data.Length)) return null;
            if (first) { type = header[0]; reset = (header[1] & 0x08) != 0; first = false; }
            body.Write(data, 0, data.Length);
            if ((header[1] & 0x01) != 0) return new TdsMessage(type, reset, body.ToArray());
        }
    }

    static bool ReadExact(Stream s, byte[] buf, int count)
    {
        int got = 0;
        while (got < count)
        {
            int n = s.Read(buf, got, count - got);
            if (n <= 0) return false;
            got += n;
        }
        return true;
    }

    /// <summary>Sends a whole response as type-0x04 packets of at most packetSize bytes.</summary>
    public static void WriteMessage(Stream s, byte[] payload, int packetSize)
    {
        int chunk = packetSize - 8, pos = 0; byte id = 1;
        var packet = new byte[packetSize];
        do
        {
            int n = Math.Min(chunk, payload.Length - pos);
            bool last = pos + n >= payload.Length;
            packet[0] = 0x04; packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((n + 8) >> 8); packet[3] = (byte)(n + 8);
            packet[4] = 0; packet[5] = 0x33; packet[6] = id++; packet[7] = 0;
            Buffer.BlockCopy(payload, pos, packet, 8, n);
            s.Write(packet, 0, n + 8);
            pos += n;
        } while (pos < payload.Length);
        s.Flush();
    }

    // ---- datetime / decimal conversions shared by reader and writer ----

    public static DateTime FromDateTime(int days, uint t300) =>
        Epoch1900.AddDays(days).AddMilliseconds((t300 * 10L + 1) / 3);

    /// <summary>SQL datetime parts (days since 1900, 1/300 s); false outside 1753..9999.</summary>
    public static bool ToDateTime(DateTime dt, out int days, out uint t300)
    {
        days = (dt.Date - Epoch1900).Days;
        long t = (dt.TimeOfDay.Ticks * 3 + 50_000) / 100_000;
        if (t >= 25_920_000) { days++; t = 0; }
        t300 = (uint)t;
        return days >= -53690 && days <= 2958463;
    }

    /// <summary>|d| * 10^scale as an integer (rounded half away from zero).</summary>
    public static BigInteger ScaledMagnitude(decimal d, int scale)
    {
        int[] bits = decimal.GetBits(d);
        int vscale = (bits[3] >> 16) & 0xFF;
        var mag = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
        if (scale >= vscale) return mag * BigInteger.Pow(10, scale - vscale);
        var div = BigInteger.Pow(10, vscale - scale);
        return (mag + div / 2) / div;
    }
}

/// <summary>Sequential reader over a request payload.</summary>
sealed class TdsReader
{
    readonly byte[] b; int pos;
    public TdsReader(byte[] data, int start = 0) { b = data; pos = start; }
    public int Position { get => pos; set => pos = value; }
    public bool AtEnd => pos >= b.Length;

    byte[] Take(int n)
    {
        if (n < 0 || pos + n > b.Length) throw new InvalidDataException("truncated TDS request");
        var r = new byte[n]; Buffer.BlockCopy(b, pos, r, 0, n); pos += n; return r;
    }
    public byte U8() { if (pos >= b.Length) throw new InvalidDataException("truncated TDS request"); return b[pos++]; }
    public ushort U16() => BitConverter.ToUInt16(Take(2));
    public int I32() => BitConverter.ToInt32(Take(4));
    public uint U32() => BitConverter.ToUInt32(Take(4));
    public ulong U64() => BitConverter.ToUInt64(Take(8));
    public string Unicode(int chars) => Encoding.Unicode.GetString(Take(chars * 2));
    public string BVarChar() => Unicode(U8());
    public string UsVarChar() => Unicode(U16());

    /// <summary>
    /// Reads TYPE_INFO plus value of an RPC parameter, of the types SqlClient sends for the
    /// portal's int, bool, DateTime and string values; NULL comes back as DBNull.
    /// </summary>
    public object TypedValue()
    {
        byte t = U8();
        switch (t)
        {
            case 0x26: case 0x68: case 0x6F:                       // intn / bitn / datetimen
            {
                U8(); int n = U8();
                if (n == 0) return DBNull.Value;
                if (t == 0x26) return I32();
                if (t == 0x68) return U8() != 0;
                int d = I32(); return Tds.FromDateTime(d, U32());
            }
            case 0xE7:                                             // nvarchar
            {
                int max = U16(); Take(5);                          // max length, collation
                byte[] raw = max == 0xFFFF ? Plp() : Short();
                return raw == null ? DBNull.Value : Encoding.Unicode.GetString(raw);
            }
            // Only the parameter types in the cases above are read; any other type byte throws
            // NotSupportedException here, whereas SQL Server accepts the remaining RPC parameter
            // types as well.
            default: throw new NotSupportedException($"parameter type 0x{t:X2} is not supported by the stand-in");
        }
    }

    byte[] Short() { int n = U16(); return n == 0xFFFF ? null : Take(n); }

    byte[] Plp()
    {
        ulong total = U64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (int n; (n = I32()) != 0;) ms.Write(Take(n));
        return ms.ToArray();
    }
}

/// <summary>Builds a response payload token by token.</summary>
sealed class TdsWriter
{
    readonly MemoryStream ms = new MemoryStream();
    public byte[] ToArray() => ms.ToArray();
    public int Length => (int)ms.Length;

    public void U8(int v) => ms.WriteByte((byte)v);
    public void U16(int v) { U8(v); U8(v >> 8); }
    public void I32(int v) => ms.Write(BitConverter.GetBytes(v));
    public void U32(uint v) => ms.Write(BitConverter.GetBytes(v));
    public void I64(long v) => ms.Write(BitConverter.GetBytes(v));
    public void Bytes(byte[] v) => ms.Write(v);
    public void Unicode(string s) => Bytes(Encoding.Unicode.GetBytes(s));
    public void BVarChar(string s) { s ??= ""; if (s.Length > 255) s = s[..255]; U8(s.Length); Unicode(s); }
    public void UsVarChar(string s) { s ??= ""; if (s.Length > 4000) s = s[..4000]; U16(s.Length); Unicode(s); }

    /// <summary>ENVCHANGE with B_VARCHAR new/old values (types 1, 2, 4).</summary>
    public void EnvChange(int type, string newValue, string oldValue)
    {
        U8(0xE3); U16(1 + 1 + 2 * newValue.Length + 1 + 2 * oldValue.Length);
        U8(type); BVarChar(newValue); BVarChar(oldValue);
    }

    /// <summary>ENVCHANGE with B_VARBYTE new/old values (collation 7, transactions 8/9/10).</summary>
    public void EnvChangeBytes(int type, byte[] newValue, byte[] oldValue)
    {
        U8(0xE3); U16(3 + newValue.Length + oldValue.Length);
        U8(type); U8(newValue.Length); Bytes(newValue); U8(oldValue.Length); Bytes(oldValue);
    }

    public void LoginAck()
    {
        const string prog = "Microsoft SQL Server";
        U8(0xAD); U16(1 + 4 + 1 + 2 * prog.Length + 4);
        U8(1); Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); BVarChar(prog); Bytes(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
    }

    /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
    public void Done(int token, int status, int curCmd, long count)
    {
        U8(token); U16(status); U16(curCmd); I64(count);
    }

    public void ReturnStatus(int value) { U8(0x79); I32(value); }

    /// <summary>ERROR (0xAA) or INFO (0xAB) token.</summary>
    public void Message(int token, int number, int state, int cls, string text, string server, string proc, int line)
    {
        text ??= ""; if (text.Length > 4000) text = text[..4000];
        server ??= ""; proc ??= "";
        U8(token); U16(4 + 1 + 1 + 2 + 2 * text.Length + 1 + 2 * Math.Min(server.Length, 255) + 1 + 2 * Math.Min(proc.Length, 255) + 4);
        I32(number); U8(state); U8(cls); UsVarChar(text); BVarChar(server); BVarChar(proc); I32(line);
    }
}

/// <summary>Maps MariaDB result columns to the SQL Server types SqlClient expects, and encodes rows.</summary>
static class ResultColumns
{
    public enum Kind { Int, Bit, Decimal, DateTime, NVarChar }
    public sealed record Col(string Name, Kind Kind, int Size, byte Precision = 0, byte Scale = 0);

    public static List<Col> Build(IReadOnlyList<System.Data.Common.DbColumn> schema, List<object[]> rows)
    {
        var cols = new List<Col>();
        for (int i = 0; i < schema.Count; i++)
        {
            var c = schema[i];
            var values = new List<object>();
            foreach (var r in rows) if (r[i] is not DBNull && r[i] != null) values.Add(r[i]);
            Type t = c.DataType ?? typeof(string);
            Col col;
            if (t == typeof(bool)) col = new Col(c.ColumnName, Kind.Bit, 1);
            else if (t == typeof(int)) col = new Col(c.ColumnName, Kind.Int, 4);
            else if (t == typeof(long))
            {
                // A computed BIGINT (COUNT(*)) is int on SQL Server: narrow it when every value fits.
                bool fits = values.TrueForAll(v => (long)v >= int.MinValue && (long)v <= int.MaxValue);
                col = new Col(c.ColumnName, Kind.Int, fits ? 4 : 8);
            }
            else if (t == typeof(decimal))
            {
                int scale = Math.Clamp(c.NumericScale ?? 0, 0, 38);
                int precision = Math.Clamp(c.NumericPrecision ?? 18, 1, 38);
                foreach (var v in values)
                    precision = Math.Max(precision, Tds.ScaledMagnitude((decimal)v, scale).ToString().Length);
                precision = Math.Min(Math.Max(precision, scale), 38);
                col = new Col(c.ColumnName, Kind.Decimal, 17, (byte)precision, (byte)scale);
            }
            else if (t == typeof(DateTime)) col = new Col(c.ColumnName, Kind.DateTime, 8);
            else
            {
                long n = Math.Max(c.ColumnSize ?? 0, 1);
                foreach (var v in values) n = Math.Max(n, Text(v).Length);
                col = new Col(c.ColumnName, Kind.NVarChar, (int)Math.Min(n, 4000));
            }
            cols.Add(col);
        }
        return cols;
    }

    static string Text(object v) => Convert.ToString(v, CultureInfo.InvariantCulture);

    public static void WriteMetadata(TdsWriter w, List<Col> cols)
    {
        w.U8(0x81); w.U16(cols.Count);
        foreach (var c in cols)
        {
            // Every column is flagged nullable whatever its source, whereas SQL Server reports
            // each column's real nullability.
            w.I32(0); w.U16(0x0009);                                // UserType, Flags: nullable
            switch (c.Kind)
            {
                case Kind.Int: w.U8(0x26); w.U8(c.Size); break;
                case Kind.Bit: w.U8(0x68); w.U8(1); break;
                case Kind.Decimal: w.U8(0x6A); w.U8(17); w.U8(c.Precision); w.U8(c.Scale); break;
                case Kind.DateTime: w.U8(0x6F); w.U8(8); break;
                case Kind.NVarChar: w.U8(0xE7); w.U16(2 * c.Size); w.Bytes(Tds.Collation); break;
            }
            w.BVarChar(c.Name);
        }
    }

    public static void WriteRow(TdsWriter w, List<Col> cols, object[] row)
    {
        w.U8(0xD1);
        for (int i = 0; i < cols.Count; i++)
        {
            var c = cols[i]; object v = row[i];
            bool isNull = v is DBNull || v == null;
            // A DateTime outside the datetime range is sent as NULL; SQL Server's datetime type
            // cannot hold such a value, so SQL Server itself never returns one.
            if (!isNull && c.Kind == Kind.DateTime && !Tds.ToDateTime((DateTime)v, out _, out _)) isNull = true;  // outside 1753..9999
            if (isNull)
            {
                if (c.Kind == Kind.NVarChar) w.U16(0xFFFF);
                else w.U8(0);
                continue;
            }
            switch (c.Kind)
            {
                case Kind.Int:
                {
                    long n = Convert.ToInt64(v);
                    w.U8(c.Size);
                    for (int k = 0; k < c.Size; k++) w.U8((int)(n >> (8 * k)));
                    break;
                }
                case Kind.Bit: w.U8(1); w.U8((bool)v ? 1 : 0); break;
                case Kind.Decimal:
                {
                    decimal d = (decimal)v;
                    var mag = Tds.ScaledMagnitude(d, c.Scale).ToByteArray(isUnsigned: true);
                    w.U8(17); w.U8(d < 0 && !mag.All(x => x == 0) ? 0 : 1);
                    var m16 = new byte[16]; Array.Copy(mag, m16, Math.Min(mag.Length, 16)); w.Bytes(m16);
                    break;
                }
                case Kind.DateTime:
                    Tds.ToDateTime((DateTime)v, out int days, out uint t300);
                    w.U8(8); w.I32(days); w.U32(t300);
                    break;
                case Kind.NVarChar: { var s = Text(v); w.U16(2 * s.Length); w.Unicode(s); break; }
            }
        }
    }
}
