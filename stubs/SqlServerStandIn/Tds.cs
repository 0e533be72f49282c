// TDS 7.4 wire helpers for the SQL Server stand-in (see Program.cs): packet framing,
// a reader for request payloads (incl. RPC parameter values) and a writer for response tokens.
// Facts: shared/spec/tds.md. Integers little-endian unless noted, text UTF-16LE.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

sealed record TdsMessage(byte Type, bool Reset, byte[] Payload);

static class Tds
{
    // SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, sort id 0x34.
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    public static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);
    public static readonly Encoding Cp1252;

    static Tds()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Cp1252 = Encoding.GetEncoding(1252);
    }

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
    public long I64() => BitConverter.ToInt64(Take(8));
    public ulong U64() => BitConverter.ToUInt64(Take(8));
    public byte[] Bytes(int n) => Take(n);
    public string Unicode(int chars) => Encoding.Unicode.GetString(Take(chars * 2));
    public string BVarChar() => Unicode(U8());
    public string UsVarChar() => Unicode(U16());

    ulong ULongN(int n) { ulong v = 0; for (int i = 0; i < n; i++) v |= (ulong)U8() << (8 * i); return v; }

    /// <summary>Reads TYPE_INFO plus value of an RPC parameter; NULL comes back as DBNull.</summary>
    public object TypedValue()
    {
        byte t = U8();
        switch (t)
        {
            case 0x1F: return DBNull.Value;                        // NULLTYPE
            case 0x30: return U8();                                // tinyint
            case 0x32: return U8() != 0;                           // bit
            case 0x34: return (short)U16();                        // smallint
            case 0x38: return I32();                               // int
            case 0x7F: return I64();                               // bigint
            case 0x3B: return BitConverter.ToSingle(Take(4));      // real
            case 0x3E: return BitConverter.ToDouble(Take(8));      // float
            case 0x3D: { int d = I32(); return Tds.FromDateTime(d, U32()); }
            case 0x3A: { int d = U16(); return Tds.Epoch1900.AddDays(d).AddMinutes(U16()); }
            case 0x3C: { long hi = I32(); long m = hi << 32 | U32(); return m / 10000m; }
            case 0x7A: return I32() / 10000m;
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24:
            {
                U8(); int n = U8();
                if (n == 0) return DBNull.Value;
                switch (t)
                {
                    case 0x26: return n switch { 1 => (object)U8(), 2 => (short)U16(), 4 => I32(), _ => I64() };
                    case 0x68: return U8() != 0;
                    case 0x6D: return n == 4 ? BitConverter.ToSingle(Take(4)) : BitConverter.ToDouble(Take(8));
                    case 0x6F:
                        if (n == 4) { int d = U16(); return Tds.Epoch1900.AddDays(d).AddMinutes(U16()); }
                        { int d = I32(); return Tds.FromDateTime(d, U32()); }
                    case 0x6E:
                        if (n == 4) return I32() / 10000m;
                        { long hi = I32(); long m = hi << 32 | U32(); return m / 10000m; }
                    default: return new Guid(Take(16));
                }
            }
            case 0x6A: case 0x6C:                                  // decimal / numeric
            {
                U8(); U8(); byte scale = U8(); int n = U8();
                if (n == 0) return DBNull.Value;
                bool positive = U8() == 1;
                var mag = new BigInteger(Take(n - 1), isUnsigned: true);
                if (mag >> 96 != 0) throw new OverflowException("decimal parameter exceeds 96 bits");
                var m = (byte[])mag.ToByteArray(isUnsigned: true).Clone();
                Array.Resize(ref m, 12);
                return new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), !positive, scale);
            }
            case 0x28: { int n = U8(); return n == 0 ? DBNull.Value : DateTime.MinValue.AddDays(ULongN(3)); }
            case 0x29: case 0x2A: case 0x2B:                       // time / datetime2 / datetimeoffset
            {
                byte scale = U8(); int n = U8();
                if (n == 0) return DBNull.Value;
                int tlen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                long ticks = (long)ULongN(tlen) * (long)Math.Pow(10, 7 - scale);
                if (t == 0x29) return new TimeSpan(ticks);
                var dt = DateTime.MinValue.AddDays(ULongN(3)).AddTicks(ticks);
                if (t == 0x2B) { short off = (short)U16(); dt = dt.AddMinutes(off); }   // wall-clock value
                return dt;
            }
            case 0xA7: case 0xAF: case 0xE7: case 0xEF:            // (n)varchar / (n)char
            {
                int max = U16(); Take(5);
                byte[] raw = max == 0xFFFF ? Plp() : Short();
                if (raw == null) return DBNull.Value;
                return t >= 0xE7 ? Encoding.Unicode.GetString(raw) : Tds.Cp1252.GetString(raw);
            }
            case 0xA5: case 0xAD:                                  // varbinary / binary
            {
                int max = U16();
                return (object)(max == 0xFFFF ? Plp() : Short()) ?? DBNull.Value;
            }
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

    public void Plp(byte[] data)
    {
        I64(data.Length);
        if (data.Length > 0) { I32(data.Length); Bytes(data); }
        I32(0);
    }
}

/// <summary>Maps MariaDB result columns to the SQL Server types SqlClient expects, and encodes rows.</summary>
static class ResultColumns
{
    public enum Kind { Int, Bit, Float, Decimal, DateTime, Time, NVarChar, NVarCharMax, VarBinary, VarBinaryMax }
    public sealed record Col(string Name, Kind Kind, int Size, byte Precision = 0, byte Scale = 0);

    static readonly TimeSpan Day = TimeSpan.FromDays(1);

    public static List<Col> Build(IReadOnlyList<System.Data.Common.DbColumn> schema, List<object[]> rows)
    {
        var cols = new List<Col>();
        for (int i = 0; i < schema.Count; i++)
        {
            var c = schema[i];
            var values = new List<object>();
            foreach (var r in rows) if (r[i] is not DBNull && r[i] != null) values.Add(r[i]);
            bool isBitType = c is MySqlConnector.MySqlDbColumn m && m.ProviderType == MySqlConnector.MySqlDbType.Bit;
            Type t = c.DataType ?? typeof(string);
            Col col;
            if (t == typeof(bool) || (isBitType && c.ColumnSize == 1)) col = new Col(c.ColumnName, Kind.Bit, 1);
            else if (t == typeof(byte)) col = new Col(c.ColumnName, Kind.Int, 1);
            else if (t == typeof(sbyte) || t == typeof(short)) col = new Col(c.ColumnName, Kind.Int, 2);
            else if (t == typeof(ushort) || t == typeof(int)) col = new Col(c.ColumnName, Kind.Int, 4);
            else if (t == typeof(uint) || isBitType) col = new Col(c.ColumnName, Kind.Int, 8);
            else if (t == typeof(long))
            {
                // A computed BIGINT (COUNT(*), CAST(... AS SIGNED)) is int on SQL Server: narrow it when every value fits.
                bool computed = string.IsNullOrEmpty(c.BaseTableName);
                bool fits = values.TrueForAll(v => (long)v >= int.MinValue && (long)v <= int.MaxValue);
                col = new Col(c.ColumnName, Kind.Int, computed && fits ? 4 : 8);
            }
            else if (t == typeof(decimal) || t == typeof(ulong))
            {
                int scale = Math.Clamp(t == typeof(ulong) ? 0 : c.NumericScale ?? 0, 0, 38);
                int precision = Math.Clamp(t == typeof(ulong) ? 20 : c.NumericPrecision ?? 18, 1, 38);
                foreach (var v in values)
                    precision = Math.Max(precision, Tds.ScaledMagnitude(System.Convert.ToDecimal(v), scale).ToString().Length);
                precision = Math.Min(Math.Max(precision, scale), 38);
                col = new Col(c.ColumnName, Kind.Decimal, 17, (byte)precision, (byte)scale);
            }
            else if (t == typeof(double)) col = new Col(c.ColumnName, Kind.Float, 8);
            else if (t == typeof(float)) col = new Col(c.ColumnName, Kind.Float, 4);
            else if (t == typeof(DateTime)) col = new Col(c.ColumnName, Kind.DateTime, 8);
            else if (t == typeof(TimeSpan) && values.TrueForAll(v => (TimeSpan)v >= TimeSpan.Zero && (TimeSpan)v < Day))
                col = new Col(c.ColumnName, Kind.Time, 5);
            else if (t == typeof(byte[]))
            {
                long n = Math.Max(c.ColumnSize ?? 0, 1);
                foreach (var v in values) n = Math.Max(n, ((byte[])v).Length);
                col = new Col(c.ColumnName, n > 8000 ? Kind.VarBinaryMax : Kind.VarBinary, (int)Math.Min(n, 8000));
            }
            else
            {
                long n = Math.Max(c.ColumnSize ?? 0, 1);
                foreach (var v in values) n = Math.Max(n, Text(v).Length);
                col = new Col(c.ColumnName, n > 4000 ? Kind.NVarCharMax : Kind.NVarChar, (int)Math.Min(n, 4000));
            }
            cols.Add(col);
        }
        return cols;
    }

    static string Text(object v) => v switch
    {
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture),
        byte[] b => Convert.ToBase64String(b),
        _ => Convert.ToString(v, CultureInfo.InvariantCulture),
    };

    public static void WriteMetadata(TdsWriter w, List<Col> cols)
    {
        w.U8(0x81); w.U16(cols.Count);
        foreach (var c in cols)
        {
            w.I32(0); w.U16(0x0009);                                // UserType, Flags: nullable (see tds.md §5)
            switch (c.Kind)
            {
                case Kind.Int: w.U8(0x26); w.U8(c.Size); break;
                case Kind.Bit: w.U8(0x68); w.U8(1); break;
                case Kind.Float: w.U8(0x6D); w.U8(c.Size); break;
                case Kind.Decimal: w.U8(0x6A); w.U8(17); w.U8(c.Precision); w.U8(c.Scale); break;
                case Kind.DateTime: w.U8(0x6F); w.U8(8); break;
                case Kind.Time: w.U8(0x29); w.U8(7); break;
                case Kind.NVarChar: w.U8(0xE7); w.U16(2 * c.Size); w.Bytes(Tds.Collation); break;
                case Kind.NVarCharMax: w.U8(0xE7); w.U16(0xFFFF); w.Bytes(Tds.Collation); break;
                case Kind.VarBinary: w.U8(0xA5); w.U16(c.Size); break;
                case Kind.VarBinaryMax: w.U8(0xA5); w.U16(0xFFFF); break;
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
            if (!isNull && c.Kind == Kind.DateTime && !Tds.ToDateTime((DateTime)v, out _, out _)) isNull = true;  // outside 1753..9999
            if (isNull)
            {
                if (c.Kind == Kind.NVarChar || c.Kind == Kind.VarBinary) w.U16(0xFFFF);
                else if (c.Kind == Kind.NVarCharMax || c.Kind == Kind.VarBinaryMax) w.I64(-1);
                else w.U8(0);
                continue;
            }
            switch (c.Kind)
            {
                case Kind.Int:
                {
                    long n = v is bool b0 ? (b0 ? 1 : 0) : Convert.ToInt64(v);
                    w.U8(c.Size);
                    for (int k = 0; k < c.Size; k++) w.U8((int)(n >> (8 * k)));
                    break;
                }
                case Kind.Bit: w.U8(1); w.U8(v is bool b ? (b ? 1 : 0) : Convert.ToUInt64(v) != 0 ? 1 : 0); break;
                case Kind.Float:
                    w.U8(c.Size);
                    w.Bytes(c.Size == 4 ? BitConverter.GetBytes(Convert.ToSingle(v)) : BitConverter.GetBytes(Convert.ToDouble(v)));
                    break;
                case Kind.Decimal:
                {
                    decimal d = Convert.ToDecimal(v);
                    var mag = Tds.ScaledMagnitude(d, c.Scale).ToByteArray(isUnsigned: true);
                    w.U8(17); w.U8(d < 0 && !mag.All(x => x == 0) ? 0 : 1);
                    var m16 = new byte[16]; Array.Copy(mag, m16, Math.Min(mag.Length, 16)); w.Bytes(m16);
                    break;
                }
                case Kind.DateTime:
                    Tds.ToDateTime((DateTime)v, out int days, out uint t300);
                    w.U8(8); w.I32(days); w.U32(t300);
                    break;
                case Kind.Time:
                {
                    long ticks = ((TimeSpan)v).Ticks;
                    w.U8(5); for (int k = 0; k < 5; k++) w.U8((int)(ticks >> (8 * k)));
                    break;
                }
                case Kind.NVarChar: { var s = Text(v); w.U16(2 * s.Length); w.Unicode(s); break; }
                case Kind.NVarCharMax: w.Plp(Encoding.Unicode.GetBytes(Text(v))); break;
                case Kind.VarBinary: { var bytes = (byte[])v; w.U16(bytes.Length); w.Bytes(bytes); break; }
                case Kind.VarBinaryMax: w.Plp((byte[])v); break;
            }
        }
    }
}
