// Stand-in for Microsoft SQL Server (SQL Server can't be had here): the TDS 7.4 protocol as Microsoft's
// open specification MS-TDS describes it — packets, SMP (MARS) framing, PRELOGIN, LOGIN7, SQL batches,
// RPC requests, transaction-manager requests, attention, and the response tokens.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>Little-endian reader over a request message.</summary>
public sealed class TdsReader
{
    public readonly byte[] Buf; public int Pos;
    public TdsReader(byte[] buf, int pos = 0) { Buf = buf; Pos = pos; }
    public bool End => Pos >= Buf.Length;
    public byte Byte() => Buf[Pos++];
    public ushort UShort() { var v = BinaryPrimitives.ReadUInt16LittleEndian(Buf.AsSpan(Pos)); Pos += 2; return v; }
    public int Int() { var v = BinaryPrimitives.ReadInt32LittleEndian(Buf.AsSpan(Pos)); Pos += 4; return v; }
    public uint UInt() { var v = BinaryPrimitives.ReadUInt32LittleEndian(Buf.AsSpan(Pos)); Pos += 4; return v; }
    public long Long() { var v = BinaryPrimitives.ReadInt64LittleEndian(Buf.AsSpan(Pos)); Pos += 8; return v; }
    public ulong ULong() { var v = BinaryPrimitives.ReadUInt64LittleEndian(Buf.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var b = Buf.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
    public string UStr(int chars) { var s = Encoding.Unicode.GetString(Buf, Pos, chars * 2); Pos += chars * 2; return s; }
    public string BVarChar() => UStr(Byte());
    public string USVarChar() => UStr(UShort());
    public void SkipAllHeaders() { int total = BinaryPrimitives.ReadInt32LittleEndian(Buf.AsSpan(Pos)); if (total >= 4 && total <= Buf.Length - Pos) Pos += total; }
}

/// <summary>Builds the token stream of one response message.</summary>
public sealed class TokenWriter
{
    public readonly MemoryStream Ms = new();
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    int lastDonePos = -1;

    public void B(byte b) => Ms.WriteByte(b);
    public void U16(int v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(s, (ushort)v); Ms.Write(s); }
    public void I32(int v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(s, v); Ms.Write(s); }
    public void U32(uint v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(s, v); Ms.Write(s); }
    public void I64(long v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(s, v); Ms.Write(s); }
    public void Raw(byte[] b) => Ms.Write(b);
    public void BVarChar(string s) { s ??= ""; B((byte)s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
    public void USVarChar(string s) { s ??= ""; U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }

    // Tokens whose body starts with a USHORT length: written into a scratch writer, then prefixed.
    void WithLength(byte token, Action<TokenWriter> body)
    {
        var t = new TokenWriter(); body(t);
        B(token); U16((int)t.Ms.Length); t.Ms.Position = 0; t.Ms.CopyTo(Ms);
    }

    public void EnvString(byte type, string nv, string ov) => WithLength(0xE3, t => { t.B(type); t.BVarChar(nv); t.BVarChar(ov); });
    public void EnvCollation() => WithLength(0xE3, t => { t.B(7); t.B(5); t.Raw(Collation); t.B(0); });
    public void EnvBeginTran(long id) => WithLength(0xE3, t => { t.B(8); t.B(8); t.I64(id); t.B(0); });
    public void EnvEndTran(byte type, long id) => WithLength(0xE3, t => { t.B(type); t.B(0); t.B(8); t.I64(id); }); // 9 commit, 10 rollback

    public void LoginAck(string progName)
        => WithLength(0xAD, t => { t.B(1); t.Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 }); t.BVarChar(progName); t.Raw(new byte[] { 15, 0, 0x07, 0xD0 }); });

    public void Message(bool error, int number, byte state, byte cls, string msg, string server, string proc = "", int line = 1)
        => WithLength(error ? (byte)0xAA : (byte)0xAB, t => { t.I32(number); t.B(state); t.B(cls); t.USVarChar(msg); t.BVarChar(server); t.BVarChar(proc); t.I32(line); });

    public const ushort DoneMore = 0x1, DoneError = 0x2, DoneCount = 0x10, DoneAttn = 0x20;
    public const byte DoneTok = 0xFD, DoneProcTok = 0xFE, DoneInProcTok = 0xFF;
    public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;

    public void Done(byte token, ushort status, ushort curCmd, long count)
    {
        B(token); lastDonePos = (int)Ms.Position; U16(status); U16(curCmd); I64(count);
    }

    /// <summary>Ends the response: the last DONE loses its MORE bit, or a final DONE is written.</summary>
    public void Finish(byte token)
    {
        if (lastDonePos >= 0 && lastDonePos + 12 == Ms.Length && Ms.GetBuffer()[lastDonePos - 1] == token)
            Ms.GetBuffer()[lastDonePos] &= unchecked((byte)~DoneMore);
        else Done(token, 0, 0, 0);
    }

    public void ReturnStatus(int v) { B(0x79); I32(v); }

    public void ReturnValue(int ordinal, string name, SqlType type, object value)
    {
        B(0xAC); U16(ordinal); BVarChar(name); B(1); U32(0); U16(1); TypeInfo(type); Value(type, SqlValues.Convert(value, type));
    }

    public void ResultSet(ResultSet rs)
    {
        B(0x81); U16(rs.Columns.Count);
        foreach (var c in rs.Columns) { U32(0); U16(0x0001 | 0x0008); TypeInfo(c.Type); BVarChar(c.Name); }
        foreach (var row in rs.Rows)
        {
            B(0xD1);
            for (int i = 0; i < rs.Columns.Count; i++) Value(rs.Columns[i].Type, row[i]);
        }
    }

    public void TypeInfo(SqlType t)
    {
        switch (t.Kind)
        {
            case SqlKind.Guid: B(0x24); B(16); break;
            case SqlKind.TinyInt: B(0x26); B(1); break;
            case SqlKind.SmallInt: B(0x26); B(2); break;
            case SqlKind.Int: B(0x26); B(4); break;
            case SqlKind.BigInt: B(0x26); B(8); break;
            case SqlKind.Bit: B(0x68); B(1); break;
            case SqlKind.Real: B(0x6D); B(4); break;
            case SqlKind.Float: B(0x6D); B(8); break;
            case SqlKind.Decimal: B(0x6A); B(17); B(t.Precision); B(t.Scale == 255 ? (byte)0 : t.Scale); break;
            case SqlKind.Money: B(0x6E); B(8); break;
            case SqlKind.DateTime: B(0x6F); B(8); break;
            case SqlKind.Date: B(0x28); break;
            case SqlKind.DateTime2: B(0x2A); B(7); break;
            case SqlKind.NVarChar: B(0xE7); U16(t.Length < 0 ? 0xFFFF : Math.Max(2, t.Length * 2)); Raw(Collation); break;
            case SqlKind.VarBinary: B(0xA5); U16(t.Length < 0 ? 0xFFFF : Math.Max(1, t.Length)); break;
        }
    }

    public void Value(SqlType t, object v)
    {
        bool isNull = v == null || v is DBNull;
        switch (t.Kind)
        {
            case SqlKind.Guid: if (isNull) B(0); else { B(16); Raw(((Guid)v).ToByteArray()); } break;
            case SqlKind.TinyInt: if (isNull) B(0); else { B(1); B((byte)v); } break;
            case SqlKind.SmallInt: if (isNull) B(0); else { B(2); U16((ushort)(short)v); } break;
            case SqlKind.Int: if (isNull) B(0); else { B(4); I32((int)v); } break;
            case SqlKind.BigInt: if (isNull) B(0); else { B(8); I64((long)v); } break;
            case SqlKind.Bit: if (isNull) B(0); else { B(1); B((bool)v ? (byte)1 : (byte)0); } break;
            case SqlKind.Real: if (isNull) B(0); else { B(4); Raw(BitConverter.GetBytes((float)v)); } break;
            case SqlKind.Float: if (isNull) B(0); else { B(8); Raw(BitConverter.GetBytes((double)v)); } break;
            case SqlKind.Money:
                if (isNull) B(0);
                else { long m = (long)Math.Round((decimal)v * 10000m); B(8); I32((int)(m >> 32)); U32((uint)m); }
                break;
            case SqlKind.Decimal:
                if (isNull) B(0);
                else
                {
                    var d = (decimal)v; var mant = SqlValues.Unscaled(d, t.Scale == 255 ? 0 : t.Scale);
                    var bytes = new byte[16]; mant.TryWriteBytes(bytes, out _, isUnsigned: true);
                    B(17); B(d < 0 ? (byte)0 : (byte)1); Raw(bytes);
                }
                break;
            case SqlKind.DateTime:
                if (isNull) B(0);
                else
                {
                    var dt = (DateTime)v; var day0 = new DateTime(1900, 1, 1);
                    int days = (int)Math.Floor((dt.Date - day0).TotalDays);
                    long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    if (ticks >= 25920000) { days++; ticks = 0; }
                    B(8); I32(days); U32((uint)ticks);
                }
                break;
            case SqlKind.Date:
                if (isNull) B(0);
                else { int days = (int)(((DateTime)v).Date - DateTime.MinValue).TotalDays; B(3); B((byte)days); B((byte)(days >> 8)); B((byte)(days >> 16)); }
                break;
            case SqlKind.DateTime2:
                if (isNull) B(0);
                else
                {
                    var dt = (DateTime)v; long time = dt.TimeOfDay.Ticks; int days = (int)(dt.Date - DateTime.MinValue).TotalDays;
                    B(8); for (int i = 0; i < 5; i++) B((byte)(time >> (8 * i))); B((byte)days); B((byte)(days >> 8)); B((byte)(days >> 16));
                }
                break;
            case SqlKind.NVarChar: Bytes(t.Length < 0, isNull ? null : Encoding.Unicode.GetBytes((string)v)); break;
            case SqlKind.VarBinary: Bytes(t.Length < 0, isNull ? null : (byte[])v); break;
        }
    }

    void Bytes(bool plp, byte[] b)
    {
        if (!plp) { if (b == null) U16(0xFFFF); else { U16(b.Length); Raw(b); } return; }
        if (b == null) { I64(-1); return; }
        I64(b.Length);
        if (b.Length > 0) { U32((uint)b.Length); Raw(b); }
        U32(0);
    }
}

/// <summary>One RPC parameter as the client sent it.</summary>
public sealed class RpcParam
{
    public string Name; public bool Output; public SqlType Type; public object Value;
}

/// <summary>Decodes TYPE_INFO and values of RPC parameters.</summary>
public static class TdsParams
{
    public static RpcParam Read(TdsReader r)
    {
        var p = new RpcParam { Name = r.BVarChar() };
        byte status = r.Byte(); p.Output = (status & 1) != 0;
        byte type = r.Byte();
        switch (type)
        {
            case 0x30: p.Type = new SqlType(SqlKind.TinyInt); p.Value = r.Byte(); break;
            case 0x32: p.Type = SqlType.Bit; p.Value = r.Byte() != 0; break;
            case 0x34: p.Type = new SqlType(SqlKind.SmallInt); p.Value = (short)r.UShort(); break;
            case 0x38: p.Type = SqlType.Int; p.Value = r.Int(); break;
            case 0x7F: p.Type = SqlType.BigInt; p.Value = r.Long(); break;
            case 0x3B: p.Type = new SqlType(SqlKind.Real); p.Value = BitConverter.ToSingle(r.Bytes(4)); break;
            case 0x3E: p.Type = SqlType.Float; p.Value = BitConverter.ToDouble(r.Bytes(8)); break;
            case 0x3D: p.Type = SqlType.DateTime; p.Value = DateTimeOf(r.Bytes(8)); break;
            // A smalldatetime parameter gets the datetime type here, where SQL Server keeps it as
            // smalldatetime.
            case 0x3A: p.Type = SqlType.DateTime; p.Value = DateTimeOf(r.Bytes(4)); break;
            case 0x3C: p.Type = new SqlType(SqlKind.Money); p.Value = MoneyOf(r.Bytes(8)); break;
            // A smallmoney parameter gets the money type here, where SQL Server keeps it as
            // smallmoney.
            case 0x7A: p.Type = new SqlType(SqlKind.Money); p.Value = MoneyOf(r.Bytes(4)); break;
            case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F:
                {
                    int maxLen = r.Byte(); int len = r.Byte(); var b = len == 0 ? null : r.Bytes(len);
                    p.Type = type switch
                    {
                        0x24 => SqlType.Guid, 0x68 => SqlType.Bit, 0x6E => new SqlType(SqlKind.Money), 0x6F => SqlType.DateTime,
                        0x6D => maxLen == 4 ? new SqlType(SqlKind.Real) : SqlType.Float, _ => SqlType.BigInt,
                    };
                    if (b != null) p.Value = type switch
                    {
                        0x24 => new Guid(b),
                        0x26 => len switch { 1 => (object)b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) },
                        0x68 => b[0] != 0,
                        0x6D => len == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
                        0x6E => MoneyOf(b),
                        _ => DateTimeOf(b),
                    };
                    if (type == 0x26) p.Type = maxLen switch { 1 => new SqlType(SqlKind.TinyInt), 2 => new SqlType(SqlKind.SmallInt), 4 => SqlType.Int, _ => SqlType.BigInt };
                    break;
                }
            case 0x6A: case 0x6C:
                {
                    r.Byte(); byte prec = r.Byte(), scale = r.Byte(); p.Type = SqlType.Decimal(prec, scale);
                    int len = r.Byte();
                    if (len > 0)
                    {
                        bool pos = r.Byte() == 1; var mant = new BigInteger(r.Bytes(len - 1), isUnsigned: true);
                        decimal d = (decimal)mant / (decimal)Math.Pow(10, scale);
                        p.Value = pos ? d : -d;
                    }
                    break;
                }
            case 0x28:
                {
                    p.Type = new SqlType(SqlKind.Date); int len = r.Byte();
                    if (len > 0) { var b = r.Bytes(3); p.Value = DateTime.MinValue.AddDays(b[0] | b[1] << 8 | b[2] << 16); }
                    break;
                }
            case 0x29: case 0x2A: case 0x2B:
                {
                    byte scale = r.Byte(); int len = r.Byte();
                    // A time parameter is carried as a nvarchar(16) string made from the TimeSpan,
                    // not as SQL Server's time type.
                    p.Type = type == 0x29 ? SqlType.NVarChar(16) : new SqlType(SqlKind.DateTime2);
                    if (len > 0)
                    {
                        int tlen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5; var b = r.Bytes(len);
                        long t = 0; for (int i = 0; i < tlen; i++) t |= (long)b[i] << (8 * i);
                        t *= (long)Math.Pow(10, 7 - scale);
                        if (type == 0x29) p.Value = new TimeSpan(t).ToString();
                        else
                        {
                            int days = b[tlen] | b[tlen + 1] << 8 | b[tlen + 2] << 16;
                            var dt = DateTime.MinValue.AddDays(days).AddTicks(t);
                            // For datetimeoffset, the offset minutes are added to the stored UTC
                            // time and the offset is then discarded. The value arrives as a
                            // datetime2 holding local time, whereas SQL Server keeps the
                            // datetimeoffset with its offset.
                            if (type == 0x2B) dt = dt.AddMinutes((short)(b[tlen + 3] | b[tlen + 4] << 8));
                            p.Value = dt;
                        }
                    }
                    break;
                }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                {
                    int max = r.UShort(); bool text = type is 0xE7 or 0xEF or 0xA7 or 0xAF; bool unicode = type is 0xE7 or 0xEF;
                    if (text) r.Bytes(5);
                    byte[] b;
                    if (max == 0xFFFF) b = ReadPlp(r);
                    else { int len = r.UShort(); b = len == 0xFFFF ? null : r.Bytes(len); }
                    p.Type = text ? SqlType.NVarChar(max == 0xFFFF ? -1 : (unicode ? max / 2 : max)) : SqlType.VarBinary(max == 0xFFFF ? -1 : max);
                    // Non-Unicode text is decoded as Latin-1, whatever collation the client sent
                    // in the five skipped bytes. SQL Server uses the code page of that collation.
                    if (b != null) p.Value = text ? (unicode ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b)) : b;
                    break;
                }
            case 0x23: case 0x63: case 0x22:
                {
                    r.Int(); if (type != 0x22) r.Bytes(5);
                    int len = r.Int(); var b = len < 0 ? null : r.Bytes(len);
                    p.Type = type == 0x22 ? SqlType.VarBinary(-1) : SqlType.NVarChar(-1);
                    if (b != null) p.Value = type == 0x22 ? b : type == 0x63 ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                    break;
                }
            case 0xF1:
                {
                    byte schema = r.Byte(); if (schema != 0) { r.BVarChar(); r.BVarChar(); r.USVarChar(); }
                    // An xml parameter becomes nvarchar(max) text here. SQL Server keeps it as xml
                    // and rejects text that is not well formed.
                    var b = ReadPlp(r); p.Type = SqlType.NVarChar(-1);
                    if (b != null) p.Value = Encoding.Unicode.GetString(b);
                    break;
                }
            // Only the parameter types handled above can be read. SQL Server also accepts others,
            // such as sql_variant and table-valued parameters, which here end the request with
            // this error.
            default: throw new SqlError(8016, $"The stand-in does not support parameter type 0x{type:X2} (parameter {p.Name}).");
        }
        return p;
    }

    static byte[] ReadPlp(TdsReader r)
    {
        ulong total = r.ULong();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        while (true) { int n = r.Int(); if (n == 0) break; ms.Write(r.Buf, r.Pos, n); r.Pos += n; }
        return ms.ToArray();
    }

    static DateTime DateTimeOf(byte[] b)
    {
        if (b.Length == 4) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
        int days = BitConverter.ToInt32(b, 0); uint t = BitConverter.ToUInt32(b, 4);
        return new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round(t * (TimeSpan.TicksPerSecond / 300.0) / 10000) * 10000);
    }

    static decimal MoneyOf(byte[] b)
    {
        long v = b.Length == 4 ? BitConverter.ToInt32(b) : ((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4);
        return v / 10000m;
    }
}

/// <summary>One client TCP connection: framing (plain TDS, then SMP when MARS is on), login and request dispatch.</summary>
public sealed class TdsConnection
{
    readonly TcpClient client; readonly NetworkStream net; readonly Server server;
    Session session;
    int packetSize = 4096;
    static int nextSpid = 51;
    readonly int spid = Interlocked.Increment(ref nextSpid);

    sealed class SmpSession { public ushort Id; public uint SeqOut; public uint LastSeqIn; public MemoryStream Msg = new(); public byte MsgType; }
    readonly Dictionary<ushort, SmpSession> smp = new();
    bool smpMode;

    public TdsConnection(TcpClient c, Server s) { client = c; server = s; net = c.GetStream(); client.NoDelay = true; }

    public void Run()
    {
        try
        {
            var plainMsg = new MemoryStream(); byte plainType = 0;
            while (true)
            {
                int first = net.ReadByte();
                if (first < 0) break;
                if (first == 0x53 && session != null) smpMode = true;
                if (smpMode)
                {
                    var h = new byte[16]; h[0] = (byte)first; ReadExact(h, 1, 15);
                    byte flags = h[1]; ushort sid = BinaryPrimitives.ReadUInt16LittleEndian(h.AsSpan(2));
                    uint len = BinaryPrimitives.ReadUInt32LittleEndian(h.AsSpan(4)); uint seq = BinaryPrimitives.ReadUInt32LittleEndian(h.AsSpan(8));
                    var payload = new byte[len - 16]; ReadExact(payload, 0, payload.Length);
                    if ((flags & 0x01) != 0) { smp[sid] = new SmpSession { Id = sid }; continue; }
                    if ((flags & 0x04) != 0) { smp.Remove(sid); continue; }
                    if ((flags & 0x08) == 0) continue; // ACK
                    if (!smp.TryGetValue(sid, out var ss)) smp[sid] = ss = new SmpSession { Id = sid };
                    ss.LastSeqIn = seq;
                    SendSmp(ss, 0x02, Array.Empty<byte>()); // grant the client a new window
                    // the payload holds TDS packet(s)
                    int off = 0;
                    while (off + 8 <= payload.Length)
                    {
                        int plen = BinaryPrimitives.ReadUInt16BigEndian(payload.AsSpan(off + 2));
                        ss.MsgType = payload[off]; byte st = payload[off + 1];
                        if ((st & 0x18) != 0 && ss.Msg.Length == 0) session?.Reset((st & 0x08) != 0);
                        ss.Msg.Write(payload, off + 8, plen - 8); off += plen;
                        if ((st & 1) != 0)
                        {
                            var msg = ss.Msg.ToArray(); ss.Msg = new MemoryStream();
                            Dispatch(ss.MsgType, msg, ss);
                        }
                    }
                }
                else
                {
                    var h = new byte[8]; h[0] = (byte)first; ReadExact(h, 1, 7);
                    int plen = BinaryPrimitives.ReadUInt16BigEndian(h.AsSpan(2));
                    var body = new byte[plen - 8]; ReadExact(body, 0, body.Length);
                    plainType = h[0];
                    if ((h[1] & 0x18) != 0 && plainMsg.Length == 0) session?.Reset((h[1] & 0x08) != 0);
                    plainMsg.Write(body);
                    if ((h[1] & 1) != 0)
                    {
                        var msg = plainMsg.ToArray(); plainMsg = new MemoryStream();
                        Dispatch(plainType, msg, null);
                        if (closeAfterReply) break;
                    }
                }
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        catch (Exception ex) { Console.Error.WriteLine("connection error: " + ex); }
        finally
        {
            try { session?.Dispose(); } catch { }
            client.Close();
        }
    }

    bool closeAfterReply;

    void ReadExact(byte[] b, int off, int n)
    {
        while (n > 0) { int k = net.Read(b, off, n); if (k <= 0) throw new IOException("closed"); off += k; n -= k; }
    }

    void Dispatch(byte type, byte[] msg, SmpSession ss)
    {
        var w = new TokenWriter();
        switch (type)
        {
            case 0x12: PreLogin(msg, ss); return;
            case 0x10: Login(msg, w); break;
            case 0x01: if (session == null) return; session.Batch(msg, w); break;
            case 0x03: if (session == null) return; session.Rpc(msg, w); break;
            case 0x0E: if (session == null) return; session.TransactionManager(msg, w); break;
            case 0x06: w.Done(TokenWriter.DoneTok, TokenWriter.DoneAttn, 0, 0); break; // attention: the reply was already sent whole
            default: return;
        }
        Send(0x04, w.Ms.ToArray(), ss);
    }

    void PreLogin(byte[] msg, SmpSession ss)
    {
        byte mars = 0; int i = 0;
        while (i < msg.Length && msg[i] != 0xFF)
        {
            byte tok = msg[i]; int off = BinaryPrimitives.ReadUInt16BigEndian(msg.AsSpan(i + 1)), len = BinaryPrimitives.ReadUInt16BigEndian(msg.AsSpan(i + 3));
            if (tok == 0x04 && len > 0 && off < msg.Length) mars = msg[off];
            i += 5;
        }
        // options: VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS
        var opts = new (byte tok, byte[] data)[] {
            (0x00, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), (0x01, new byte[] { 2 }), (0x02, new byte[] { 0 }),
            (0x03, new byte[0]), (0x04, new byte[] { mars }) };
        // Encryption is always answered as not supported. A client that requires encryption
        // therefore gives up on the connection, whereas SQL Server can negotiate TLS at this step.
        var ms = new MemoryStream(); int dataOff = opts.Length * 5 + 1; var data = new MemoryStream();
        foreach (var (tok, d) in opts)
        {
            ms.WriteByte(tok); ms.WriteByte((byte)((dataOff + data.Length) >> 8)); ms.WriteByte((byte)(dataOff + data.Length));
            ms.WriteByte((byte)(d.Length >> 8)); ms.WriteByte((byte)d.Length); data.Write(d);
        }
        ms.WriteByte(0xFF); data.Position = 0; data.CopyTo(ms);
        Send(0x04, ms.ToArray(), ss);
    }

    void Login(byte[] msg, TokenWriter w)
    {
        var r = new TdsReader(msg);
        int requestedPacket = BinaryPrimitives.ReadInt32LittleEndian(msg.AsSpan(8));
        string Field(int at, bool password = false)
        {
            int off = BinaryPrimitives.ReadUInt16LittleEndian(msg.AsSpan(at)), len = BinaryPrimitives.ReadUInt16LittleEndian(msg.AsSpan(at + 2));
            var b = msg.AsSpan(off, len * 2).ToArray();
            if (password) for (int k = 0; k < b.Length; k++) { byte x = (byte)(b[k] ^ 0xA5); b[k] = (byte)(((x & 0x0F) << 4) | (x >> 4)); }
            return Encoding.Unicode.GetString(b);
        }
        string user = Field(40), pwd = Field(44, true), app = Field(48), db = Field(68);
        if (requestedPacket >= 512 && requestedPacket <= 32767) packetSize = requestedPacket;
        // Only the single login held by the server object is accepted, and only through SQL
        // authentication. No SSPI data is read, so integrated Windows authentication, which SQL
        // Server supports, cannot succeed here.
        if (!string.Equals(user, server.User, StringComparison.OrdinalIgnoreCase) || pwd != server.Password)
        {
            w.Message(true, 18456, 1, 14, $"Login failed for user '{user}'.", server.Name, "", 1);
            w.Done(TokenWriter.DoneTok, TokenWriter.DoneError, 0, 0);
            closeAfterReply = true;
            return;
        }
        if (string.IsNullOrEmpty(db)) db = "master";
        try
        {
            session = new Session(server, user, db, spid);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("login: " + e);
            w.Message(true, 4060, 1, 11, $"Cannot open database \"{db}\" requested by the login. The login failed. ({e.Message})", server.Name);
            w.Message(true, 18456, 1, 14, $"Login failed for user '{user}'.", server.Name);
            w.Done(TokenWriter.DoneTok, TokenWriter.DoneError, 0, 0);
            closeAfterReply = true;
            return;
        }
        w.EnvString(1, session.Catalog, "master");
        w.Message(false, 5701, 2, 0, $"Changed database context to '{session.Catalog}'.", server.Name);
        w.EnvCollation();
        w.EnvString(2, "us_english", "");
        w.LoginAck("Microsoft SQL Server");
        w.EnvString(4, packetSize.ToString(), "4096");
        w.Done(TokenWriter.DoneTok, 0, 0, 0);
    }

    byte packetId;

    /// <summary>Sends a message as TDS packets of the negotiated size, each in an SMP DATA packet when on a MARS session.</summary>
    void Send(byte type, byte[] payload, SmpSession ss)
    {
        int max = packetSize - 8, off = 0;
        var outBuf = new MemoryStream();
        do
        {
            int n = Math.Min(max, payload.Length - off);
            bool last = off + n >= payload.Length;
            var pkt = new byte[n + 8];
            pkt[0] = type; pkt[1] = (byte)(last ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(2), (ushort)(n + 8));
            BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(4), (ushort)spid);
            pkt[6] = ++packetId; pkt[7] = 0;
            Buffer.BlockCopy(payload, off, pkt, 8, n);
            if (ss != null) outBuf.Write(SmpPacket(ss, 0x08, pkt)); else outBuf.Write(pkt);
            off += n;
        } while (off < payload.Length);
        net.Write(outBuf.GetBuffer(), 0, (int)outBuf.Length);
    }

    byte[] SmpPacket(SmpSession ss, byte flags, byte[] data)
    {
        var p = new byte[16 + data.Length];
        p[0] = 0x53; p[1] = flags;
        BinaryPrimitives.WriteUInt16LittleEndian(p.AsSpan(2), ss.Id);
        BinaryPrimitives.WriteUInt32LittleEndian(p.AsSpan(4), (uint)p.Length);
        BinaryPrimitives.WriteUInt32LittleEndian(p.AsSpan(8), flags == 0x08 ? ++ss.SeqOut : ss.SeqOut);
        BinaryPrimitives.WriteUInt32LittleEndian(p.AsSpan(12), ss.LastSeqIn + 4);
        Buffer.BlockCopy(data, 0, p, 16, data.Length);
        return p;
    }

    void SendSmp(SmpSession ss, byte flags, byte[] data) { var p = SmpPacket(ss, flags, data); net.Write(p, 0, p.Length); }
}
