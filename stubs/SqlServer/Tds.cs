// Stand-in for SQL Server: the TDS 7.4 side (PRELOGIN, LOGIN7, SQL batches, RPC, transaction requests, result tokens).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    sealed class TdsWriter
    {
        public const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
        public const int MORE = 1, ERROR = 2, COUNT = 0x10, ATTN = 0x20;
        /// <summary>
        /// Every database and column reports this one fixed collation, whereas SQL Server reports
        /// the collation of each database and column.
        /// </summary>
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
        readonly MemoryStream ms = new MemoryStream();
        long lastDone = -1;

        public byte[] ToArray() => ms.ToArray();
        void B(int v) => ms.WriteByte((byte)v);
        void U16(int v) { B(v); B(v >> 8); }
        void I32(int v) { U16(v); U16(v >> 16); }
        void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
        void Bytes(byte[] b) => ms.Write(b, 0, b.Length);
        void BVar(string s) { s = s ?? ""; if (s.Length > 255) s = s.Substring(0, 255); B(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        void USVar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        public void Done(byte tok, int status, int curCmd, long count) { lastDone = ms.Length; B(tok); U16(status); U16(curCmd); I64(count); }

        // The last DONE of a response carries no MORE bit.
        public void Finish(byte tok, bool error)
        {
            if (lastDone >= 0 && lastDone + 13 == ms.Length)
            {
                var buf = ms.GetBuffer(); int st = buf[lastDone + 1] | buf[lastDone + 2] << 8;
                st = (st & ~MORE) | (error ? ERROR : 0);
                buf[lastDone + 1] = (byte)st; buf[lastDone + 2] = (byte)(st >> 8);
            }
            else Done(tok, error ? ERROR : 0, 0, 0);
        }

        public void EnvChange(int type, string nv, string ov)
        {
            B(0xE3); U16(3 + 2 * (nv.Length + ov.Length)); B(type); BVar(nv); BVar(ov);
        }

        public void EnvChangeBytes(int type, byte[] nv, byte[] ov)
        {
            B(0xE3); U16(3 + nv.Length + ov.Length); B(type); B(nv.Length); Bytes(nv); B(ov.Length); Bytes(ov);
        }

        public void Collation0() => EnvChangeBytes(7, Collation, new byte[0]);

        public void LoginAck()
        {
            string prog = "Microsoft SQL Server";
            // The TDS version and server version sent here are fixed, whatever the client offers,
            // unlike SQL Server, which answers with what it negotiates.
            B(0xAD); U16(1 + 4 + 1 + 2 * prog.Length + 4); B(1); Bytes(new byte[] { 0x74, 0, 0, 4 }); BVar(prog); Bytes(new byte[] { 16, 0, 0x07, 0xD0 });
        }

        public void Error(SqlError e)
        {
            // The server name in every error is fixed as localhost, whereas SQL Server sends its
            // own instance name.
            string msg = e.Message ?? "", srv = "localhost", proc = e.Proc ?? "";
            if (msg.Length > 4000) msg = msg.Substring(0, 4000);
            if (proc.Length > 128) proc = proc.Substring(0, 128);
            B(0xAA); U16(4 + 1 + 1 + 2 + 2 * msg.Length + 1 + 2 * srv.Length + 1 + 2 * proc.Length + 4);
            I32(e.Number); B(e.State); B(e.Class); USVar(msg); BVar(srv); BVar(proc); I32(Math.Max(e.Line, 1));
        }

        public void ReturnStatus(long v) { B(0x79); I32((int)v); }

        public void ReturnValue(int ordinal, string name, TType t, object v)
        {
            t = Wire(t);
            B(0xAC); U16(ordinal); BVar(name); B(1); I32(0); U16(0); TypeInfo(t); Value(t, ToClr(v, t));
        }

        // ---------------- result sets ----------------
        public void Result(Col[] cols, List<object[]> rows)
        {
            var types = new TType[cols.Length];
            var vals = new object[rows.Count][];
            for (int r = 0; r < rows.Count; r++) vals[r] = new object[cols.Length];
            for (int c = 0; c < cols.Length; c++)
            {
                TType t = cols[c].T;
                if (!t.Known)
                {
                    t = TType.Null;
                    foreach (var row in rows) t = TType.Common(t, TType.OfValue(row[c]));
                    if (!t.Known) t = TType.Int;
                }
                t = Wire(t);
                // Column types come from the stored rows. An unknown type is inferred from the
                // values, and text longer than the declared length is widened to nvarchar(max).
                // SQL Server always reports the declared column type.
                if (t.K == K.NVarChar && t.Len > 0 && rows.Any(row => row[c] is string s && s.Length > t.Len)) t = TType.NVarMax;
                try { for (int r = 0; r < rows.Count; r++) vals[r][c] = ToClr(rows[r][c], t); }
                catch (Exception)
                {
                    // A column whose values fail to convert to its type is sent as nvarchar(max)
                    // text instead of raising an error.
                    t = TType.NVarMax;
                    for (int r = 0; r < rows.Count; r++) vals[r][c] = ToClr(rows[r][c], t);
                }
                types[c] = t;
            }
            B(0x81); U16(cols.Length);
            // Every column is flagged nullable with user type 0, whereas SQL Server reports each
            // column's real nullability.
            for (int c = 0; c < cols.Length; c++) { I32(0); U16(1); TypeInfo(types[c]); BVar(cols[c].Name); }
            foreach (var row in vals) { B(0xD1); for (int c = 0; c < cols.Length; c++) Value(types[c], row[c]); }
        }

        // The type a value travels as: all text as nvarchar, values of unknown type as nvarchar(max).
        static TType Wire(TType t)
        {
            if (t.IsString) return t.K == K.NVarChar ? t : new TType(K.NVarChar, t.Len);
            return t.Known ? t : TType.NVarMax;
        }

        static bool Plp(TType t) => t.Len <= 0 || t.Len > 4000;

        static object ToClr(object v, TType t)
        {
            if (v == null) return null;
            switch (t.K)
            {
                case K.Bit: return (long)TType.Conv(v, t) != 0;
                case K.Int: return (int)(long)TType.Conv(v, t);
                case K.BigInt: return (long)TType.Conv(v, t);
                case K.Decimal:
                    {
                        decimal d = v is long l ? l : v is double x ? (decimal)x : decimal.Parse(((string)v).Trim(), System.Globalization.NumberStyles.Float, TType.Inv);
                        return Math.Round(d, t.S, MidpointRounding.AwayFromZero);
                    }
                case K.Float: return (double)TType.Conv(v, t);
                case K.Date: case K.DateTime:
                    if (!TType.TryDate(v is string ? v : TType.Conv(v, TType.DateTime), out var dt)) throw new FormatException();
                    return dt;
                case K.Guid: return Guid.Parse(((string)v).Trim());
                default: return v is string s ? s : (string)TType.Conv(v, TType.NVarMax);
            }
        }

        void TypeInfo(TType t)
        {
            switch (t.K)
            {
                case K.Bit: B(0x68); B(1); break;
                case K.Int: B(0x26); B(4); break;
                case K.BigInt: B(0x26); B(8); break;
                case K.Decimal: B(0x6A); B(17); B(Math.Max(t.P, 1)); B(t.S); break;
                case K.Float: B(0x6D); B(8); break;
                case K.Date: B(0x28); break;
                case K.DateTime: B(0x6F); B(8); break;
                case K.Guid: B(0x24); B(16); break;
                default: B(0xE7); U16(Plp(t) ? 0xFFFF : 2 * t.Len); Bytes(Collation); break;
            }
        }

        void Value(TType t, object v)
        {
            switch (t.K)
            {
                case K.Bit: if (v == null) B(0); else { B(1); B((bool)v ? 1 : 0); } break;
                case K.Int: case K.BigInt:
                    {
                        int size = t.K == K.Int ? 4 : 8;
                        if (v == null) { B(0); break; }
                        long l = Convert.ToInt64(v); B(size); for (int k = 0; k < size; k++) B((int)(l >> (8 * k)));
                        break;
                    }
                case K.Decimal:
                    {
                        if (v == null) { B(0); break; }
                        decimal d = (decimal)v; int[] bits = decimal.GetBits(d); int scale = (bits[3] >> 16) & 0xFF;
                        var m = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
                        if (scale < t.S) m *= BigInteger.Pow(10, t.S - scale); else if (scale > t.S) m /= BigInteger.Pow(10, scale - t.S);
                        B(17); B(d < 0 ? 0 : 1);
                        var mb = m.ToByteArray(); for (int k = 0; k < 16; k++) B(k < mb.Length ? mb[k] : 0);
                        break;
                    }
                case K.Float: if (v == null) B(0); else { B(8); I64(BitConverter.DoubleToInt64Bits((double)v)); } break;
                case K.Date:
                    if (v == null) { B(0); break; }
                    { int days = (int)(((DateTime)v).Date - DateTime.MinValue).TotalDays; B(3); B(days); B(days >> 8); B(days >> 16); }
                    break;
                case K.DateTime:
                    {
                        if (v == null) { B(0); break; }
                        var d = (DateTime)v; var basis = new DateTime(1900, 1, 1);
                        int days = (int)Math.Floor((d.Date - basis).TotalDays);
                        long ticks = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        if (ticks >= 300L * 86400) { days++; ticks = 0; }
                        B(8); I32(days); I32((int)ticks); break;
                    }
                case K.Guid: if (v == null) B(0); else { B(16); Bytes(((Guid)v).ToByteArray()); } break;
                default:
                    {
                        byte[] data = v == null ? null : Encoding.Unicode.GetBytes((string)v);
                        if (Plp(t))
                        {
                            if (data == null) { I64(-1); break; }
                            I64(data.Length); if (data.Length > 0) { I32(data.Length); Bytes(data); }
                            I32(0);
                        }
                        else if (data == null) U16(0xFFFF);
                        else { U16(data.Length); Bytes(data); }
                        break;
                    }
            }
        }
    }

    // One client connection.
    sealed class TdsConn
    {
        readonly NetworkStream ns; int packetSize = 4096;
        static readonly Encoding Ansi;
        static TdsConn() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); Ansi = Encoding.GetEncoding(1252); }
        public TdsConn(TcpClient c) { ns = c.GetStream(); }

        bool ReadFull(byte[] b, int n)
        {
            int o = 0;
            while (o < n) { int k = ns.Read(b, o, n - o); if (k <= 0) return false; o += k; }
            return true;
        }

        (byte Type, byte Status, byte[] Data)? Read()
        {
            var ms = new MemoryStream(); var h = new byte[8]; byte type = 0, status0 = 0; bool first = true;
            while (true)
            {
                if (!ReadFull(h, 8)) return null;
                int len = h[2] << 8 | h[3];
                var body = new byte[len - 8]; if (!ReadFull(body, body.Length)) return null;
                if (first) { type = h[0]; status0 = h[1]; first = false; }
                ms.Write(body, 0, body.Length);
                if ((h[1] & 1) != 0) return (type, status0, ms.ToArray());
            }
        }

        void Send(byte type, byte[] data)
        {
            int max = packetSize - 8, off = 0; byte id = 1;
            do
            {
                int n = Math.Min(max, data.Length - off); var p = new byte[n + 8];
                p[0] = type; p[1] = (byte)(off + n >= data.Length ? 1 : 0); p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = id++;
                Array.Copy(data, off, p, 8, n); ns.Write(p, 0, p.Length); off += n;
            } while (off < data.Length);
        }

        static byte[] Prelogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, MARS
            var opts = new (byte Tok, byte[] Data)[] { (0, new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (4, new byte[] { 0 }) };
            var ms = new MemoryStream(); int off = opts.Length * 5 + 1;
            foreach (var o in opts) { ms.WriteByte(o.Tok); ms.WriteByte((byte)(off >> 8)); ms.WriteByte((byte)off); ms.WriteByte(0); ms.WriteByte((byte)o.Data.Length); off += o.Data.Length; }
            ms.WriteByte(0xFF);
            foreach (var o in opts) ms.Write(o.Data, 0, o.Data.Length);
            return ms.ToArray();
        }

        public void Run()
        {
            Session ses = null;
            try
            {
                var pre = Read(); if (pre == null || pre.Value.Type != 0x12) return;
                Send(4, Prelogin());
                var login = Read(); if (login == null || login.Value.Type != 0x10) return;
                var d = login.Value.Data;
                // Only the packet size and database name are taken from LOGIN7, and no user name
                // or password is checked, unlike SQL Server.
                int reqSize = BitConverter.ToInt32(d, 8);
                int dbOff = BitConverter.ToUInt16(d, 68), dbLen = BitConverter.ToUInt16(d, 70);
                // An empty database name falls back to master, whereas SQL Server uses the login's
                // default database.
                string db = dbLen > 0 ? Encoding.Unicode.GetString(d, dbOff, dbLen * 2) : "master";
                var w = new TdsWriter();
                try { ses = new Session(db); }
                catch (Exception ex)
                {
                    w.Error(new SqlError(4060, "Cannot open database \"" + db + "\" requested by the login. " + ex.Message, 1, 11)); w.Done(TdsWriter.DONE, TdsWriter.ERROR, 0, 0);
                    Send(4, w.ToArray()); return;
                }
                w.EnvChange(1, db, "master");
                w.Collation0();
                // The language is always us_english, regardless of what the login requests.
                w.EnvChange(2, "us_english", "");
                if (reqSize >= 512 && reqSize <= 32767) { w.EnvChange(4, reqSize.ToString(), packetSize.ToString()); }
                w.LoginAck();
                w.Done(TdsWriter.DONE, 0, 0, 0);
                Send(4, w.ToArray());
                if (reqSize >= 512 && reqSize <= 32767) packetSize = reqSize;
                while (true)
                {
                    var m = Read(); if (m == null) return;
                    var (type, status, data) = m.Value;
                    if ((status & 0x18) != 0) ses.Reset((status & 0x10) != 0);
                    ses.W = new TdsWriter();
                    Handle(ses, type, data);
                    Send(4, ses.W.ToArray());
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                if (ses != null) { ses.Rollback(); ses.Dispose(); }
                ns.Dispose();
            }
        }

        void Handle(Session ses, byte type, byte[] data)
        {
            var w = ses.W; int startTran = ses.TranCount; bool err = false; Session.FuncError = null;
            var r = new BinaryReader(new MemoryStream(data), Encoding.Unicode);
            // An attention packet only gets a DONE with ATTN set. Each request is handled in full
            // before the next read, so nothing is ever cancelled.
            if (type == 6) { w.Done(TdsWriter.DONE, TdsWriter.ATTN, 0, 0); return; }
            try
            {
                if (type == 1 || type == 3 || type == 14) { uint total = r.ReadUInt32(); r.BaseStream.Position = total; }
                if (type == 1) ses.Batch(Encoding.Unicode.GetString(data, (int)r.BaseStream.Position, data.Length - (int)r.BaseStream.Position));
                else if (type == 3) Rpc(ses, r);
                else if (type == 14)
                {
                    int req = r.ReadUInt16();
                    if (req == 5)
                    {
                        ses.Tran("BEGIN");
                        // The transaction descriptor is the session's hash code, not a descriptor
                        // assigned by a transaction manager.
                        w.EnvChangeBytes(8, BitConverter.GetBytes((long)ses.GetHashCode()), new byte[0]);
                    }
                    else if (req == 7 || req == 8)
                    {
                        if (req == 7) { if (ses.TranCount > 0) { ses.TranCount = 1; ses.Tran("COMMIT"); } } else ses.Rollback();
                        w.EnvChangeBytes(req == 7 ? 9 : 10, new byte[0], BitConverter.GetBytes((long)ses.GetHashCode()));
                    }
                    w.Done(TdsWriter.DONE, 0, 0, 0);
                }
                else throw new SqlError(40000, "Unsupported TDS message type " + type + ".");
            }
            catch (Exception ex)
            {
                var e = Session.Map(ex);
                ses.AfterError(startTran);
                w.Error(e); err = true;
            }
            w.Finish(type == 3 ? TdsWriter.DONEPROC : TdsWriter.DONE, err);
        }

        string BVar(BinaryReader r) { int n = r.ReadByte(); return new string(r.ReadChars(n)); }

        void Rpc(Session ses, BinaryReader r)
        {
            var s = r.BaseStream;
            while (s.Position < s.Length)
            {
                int nameLen = r.ReadUInt16(); string name = null; int procId = 0;
                if (nameLen == 0xFFFF) procId = r.ReadUInt16(); else name = new string(r.ReadChars(nameLen));
                r.ReadUInt16();
                var args = new List<Arg>();
                while (s.Position < s.Length)
                {
                    int b = s.ReadByte();
                    if (b == 0x80 || b == 0xFF || b == 0xFE) break;
                    s.Position--;
                    var a = new Arg { Name = BVar(r) }; int st = r.ReadByte(); a.Out = (st & 1) != 0; a.IsDefault = (st & 2) != 0;
                    (a.T, a.V) = ReadValue(r);
                    if (a.Name == "") a.Name = null;
                    args.Add(a);
                }
                var w = ses.W;
                // Of the numbered system procedures, only 10 (sp_executesql) is handled. Any other
                // ID is rejected below, though SQL Server also accepts others such as sp_prepare.
                if (procId == 10 || string.Equals(name, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    string sql = (string)args[0].V;
                    var decls = args.Count > 1 ? new Parser((string)args[1].V ?? "").ParamDecls() : new List<ProcParam>();
                    var rest = args.Skip(2).ToList();
                    for (int k = 0; k < rest.Count; k++) if (rest[k].Name == null && k < decls.Count) rest[k].Name = decls[k].Name;
                    ses.ExecuteSql(sql, decls, rest);
                    w.ReturnStatus(0);
                }
                else
                {
                    if (procId != 0) throw new SqlError(40000, "System procedure " + procId + " is not supported by this stand-in.");
                    // The name keeps only its last dotted part, with brackets trimmed, so schema
                    // and database qualifiers are ignored.
                    string proc = name.Split('.').Last().Trim('[', ']');
                    w.ReturnStatus(ses.CallProc(proc, args));
                }
                for (int k = 0; k < args.Count; k++) if (args[k].Out) w.ReturnValue(k, args[k].Name, args[k].T, args[k].V);
                w.Done(TdsWriter.DONEPROC, TdsWriter.MORE, 0, 0);
            }
        }

        static byte[] Plp(BinaryReader r)
        {
            ulong total = r.ReadUInt64();
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            while (true) { int n = r.ReadInt32(); if (n == 0) break; var b = r.ReadBytes(n); ms.Write(b, 0, b.Length); }
            return ms.ToArray();
        }

        static DateTime Date3(BinaryReader r) { var b = r.ReadBytes(3); return DateTime.MinValue.AddDays(b[0] | b[1] << 8 | b[2] << 16); }

        // One RPC parameter's TYPE_INFO and value, as a SQLite-ready value and its T-SQL type.
        (TType, object) ReadValue(BinaryReader r)
        {
            int ty = r.ReadByte();
            switch (ty)
            {
                case 0x26: case 0x68: case 0x6D: case 0x24: case 0x6F:
                    {
                        int max = r.ReadByte(), n = r.ReadByte();
                        TType t = ty == 0x26 ? (max == 8 ? TType.BigInt : TType.Int) : ty == 0x68 ? TType.Bit : ty == 0x6D ? TType.Float : ty == 0x24 ? TType.Guid : TType.DateTime;
                        if (n == 0) return (t, null);
                        var b = r.ReadBytes(n);
                        switch (ty)
                        {
                            case 0x26: { long v = 0; for (int k = n - 1; k >= 0; k--) v = v << 8 | b[k]; if (n < 8 && (b[n - 1] & 0x80) != 0 && n > 1) v -= 1L << (8 * n); return (t, v); }
                            case 0x68: return (t, b[0] != 0 ? 1L : 0L);
                            case 0x6D: return (t, n == 4 ? (double)BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0));
                            case 0x24: return (t, new Guid(b).ToString("D").ToUpperInvariant());
                            default:
                                var basis = new DateTime(1900, 1, 1);
                                var dt = n == 4 ? basis.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                                    : basis.AddDays(BitConverter.ToInt32(b, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(b, 4) * (TimeSpan.TicksPerSecond / 300.0)));
                                return (t, TType.DateText(dt));
                        }
                    }
                case 0x6A: case 0x6C:
                    {
                        r.ReadByte(); int p = r.ReadByte(), sc = r.ReadByte(), n = r.ReadByte();
                        var t = new TType(K.Decimal, 0, p, sc);
                        if (n == 0) return (t, null);
                        int sign = r.ReadByte(); var mag = r.ReadBytes(n - 1);
                        var m = new BigInteger(mag.Concat(new byte[] { 0 }).ToArray());
                        // Decimal parameters become doubles, so digits beyond double precision are
                        // lost, whereas SQL Server keeps them exact.
                        double v = (double)m / Math.Pow(10, sc);
                        return (t, sign == 0 ? -v : v);
                    }
                case 0x28: { int n = r.ReadByte(); return (TType.Date, n == 0 ? null : Date3(r).ToString("yyyy-MM-dd", TType.Inv)); }
                case 0x2A:
                    {
                        int sc = r.ReadByte(), n = r.ReadByte();
                        if (n == 0) return (TType.DateTime, null);
                        var b = r.ReadBytes(n - 3); long v = 0; for (int k = b.Length - 1; k >= 0; k--) v = v << 8 | b[k];
                        for (int k = sc; k < 7; k++) v *= 10;
                        return (TType.DateTime, TType.DateText(Date3(r).AddTicks(v)));
                    }
                case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                    {
                        // The parameter's collation bytes are skipped. Non-Unicode text is always
                        // decoded as code page 1252, whereas SQL Server uses the collation that
                        // was sent.
                        int max = r.ReadUInt16(); bool uni = ty == 0xE7 || ty == 0xEF; r.ReadBytes(5);
                        var t = new TType(ty == 0xA7 ? K.VarChar : ty == 0xAF ? K.Char : ty == 0xE7 ? K.NVarChar : K.NChar, max == 0xFFFF ? -1 : uni ? max / 2 : max);
                        byte[] b;
                        if (max == 0xFFFF) b = Plp(r);
                        else { int n = r.ReadUInt16(); b = n == 0xFFFF ? null : r.ReadBytes(n); }
                        return (t, b == null ? null : uni ? Encoding.Unicode.GetString(b) : Ansi.GetString(b));
                    }
                case 0x23: case 0x63:   // text/ntext: how SqlClient sends sp_executesql statements over 4000 characters
                    {
                        r.ReadInt32(); r.ReadBytes(5);
                        var t = new TType(ty == 0x63 ? K.NVarChar : K.VarChar, -1);
                        int n = r.ReadInt32(); if (n == -1) return (t, null);
                        var b = r.ReadBytes(n);
                        return (t, ty == 0x63 ? Encoding.Unicode.GetString(b) : Ansi.GetString(b));
                    }
            }
            // Other parameter types, such as varbinary or time, are rejected, though SQL Server
            // accepts them.
            throw new SqlError(40000, "Parameter type 0x" + ty.ToString("X2") + " is not supported by this stand-in.");
        }
    }
}
