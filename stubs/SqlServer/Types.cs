// Stand-in for SQL Server: the T-SQL data types, how SQLite stores them, and the conversions between them.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    // Ordered by SQL Server's data type precedence (higher wins in expressions).
    enum K { Null, Bool, Unknown, Binary, VarBinary, Char, VarChar, NChar, NVarChar, Guid, Bit, TinyInt, SmallInt, Int, BigInt, Money, Decimal, Real, Float, Time, Date, DateTime, DateTime2 }

    sealed class TType
    {
        public K K; public int Len; public int P, S;   // Len: characters/bytes, -1 = max, 0 = not given
        public TType(K k, int len = 0, int p = 0, int s = 0) { K = k; Len = len; P = p; S = s; }

        public static readonly TType Null = new TType(K.Null), Bool = new TType(K.Bool), Unknown = new TType(K.Unknown),
            Int = new TType(K.Int), BigInt = new TType(K.BigInt), Bit = new TType(K.Bit), Float = new TType(K.Float),
            DateTime = new TType(K.DateTime), Date = new TType(K.Date), Guid = new TType(K.Guid),
            NVarChar = new TType(K.NVarChar, 4000), NVarMax = new TType(K.NVarChar, -1), Identity = new TType(K.Decimal, 0, 38, 0);

        public bool IsString => K >= K.Char && K <= K.NVarChar;
        public bool IsInt => K >= K.Bit && K <= K.BigInt;
        public bool IsNumeric => K >= K.Bit && K <= K.Float;
        public bool IsDate => K >= K.Time;
        public bool Known => K > K.Unknown;

        public override string ToString()
        {
            switch (K)
            {
                case K.Decimal: return "decimal(" + P + "," + S + ")";
                case K.Char: case K.VarChar: case K.NChar: case K.NVarChar: case K.Binary: case K.VarBinary:
                    return K.ToString().ToLowerInvariant() + (Len == 0 ? "" : "(" + (Len < 0 ? "max" : Len.ToString()) + ")");
                case K.Guid: return "uniqueidentifier";
                case K.Null: case K.Bool: case K.Unknown: return "sql_variant";
                default: return K.ToString().ToLowerInvariant();
            }
        }

        // Column affinity in the SQLite file; text compares case-insensitively as SQL Server's default collation does.
        public string Affinity => IsInt ? "INTEGER" : IsNumeric ? "REAL" : K <= K.VarBinary && K >= K.Binary ? "BLOB" : "TEXT COLLATE NOCASE";

        static readonly ConcurrentDictionary<string, TType> cache = new ConcurrentDictionary<string, TType>();
        static readonly Regex rx = new Regex(@"^\s*\[?([a-z0-9_ ]+?)\]?\s*(?:\(\s*(max|\d+)\s*(?:,\s*(\d+)\s*)?\))?\s*$", RegexOptions.IgnoreCase);

        public static TType Parse(string text)
        {
            return cache.GetOrAdd(text, t =>
            {
                var m = rx.Match(t);
                if (!m.Success) throw new SqlError(2715, "Column, parameter, or variable: cannot find data type " + t + ".");
                string n = m.Groups[1].Value.ToLowerInvariant();
                int a = m.Groups[2].Success ? (m.Groups[2].Value.ToLowerInvariant() == "max" ? -1 : int.Parse(m.Groups[2].Value)) : 0;
                int b = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0;
                switch (n)
                {
                    case "int": case "integer": return new TType(K.Int);
                    case "bigint": return new TType(K.BigInt);
                    case "smallint": return new TType(K.SmallInt);
                    case "tinyint": return new TType(K.TinyInt);
                    case "bit": return new TType(K.Bit);
                    case "decimal": case "numeric": return new TType(K.Decimal, 0, a == 0 ? 18 : a, b);
                    case "money": return new TType(K.Decimal, 0, 19, 4);
                    case "smallmoney": return new TType(K.Decimal, 0, 10, 4);
                    case "float": return new TType(a > 0 && a <= 24 ? K.Real : K.Float);
                    case "real": return new TType(K.Real);
                    case "date": return new TType(K.Date);
                    case "time": return new TType(K.Time);
                    case "datetime": case "smalldatetime": return new TType(K.DateTime);
                    case "datetime2": case "datetimeoffset": return new TType(K.DateTime2);
                    case "uniqueidentifier": return new TType(K.Guid);
                    case "char": case "character": return new TType(K.Char, a == 0 ? 1 : a);
                    case "varchar": return new TType(K.VarChar, a);
                    case "nchar": return new TType(K.NChar, a == 0 ? 1 : a);
                    case "nvarchar": case "sysname": return new TType(K.NVarChar, n == "sysname" ? 128 : a);
                    case "text": return new TType(K.VarChar, -1);
                    case "ntext": case "xml": return new TType(K.NVarChar, -1);
                    case "binary": return new TType(K.Binary, a == 0 ? 1 : a);
                    case "sql_variant": return Unknown;
                    case "varbinary": case "image": case "timestamp": case "rowversion": return new TType(K.VarBinary, n == "image" ? -1 : a);
                }
                throw new SqlError(2715, "Column, parameter, or variable: cannot find data type " + t + ".");
            });
        }

        static TType AsDec(TType t) => t.K == K.Decimal ? t : t.K == K.BigInt ? new TType(K.Decimal, 0, 19, 0) : t.K == K.Money ? new TType(K.Decimal, 0, 19, 4) : new TType(K.Decimal, 0, 10, 0);

        static TType Dec(int p, int s)
        {
            if (p > 38) { s = Math.Max(s - (p - 38), Math.Min(s, 6)); p = 38; }
            return new TType(K.Decimal, 0, p, s);
        }

        // Result type of CASE, UNION, COALESCE and of + - on mixed operands.
        public static TType Common(TType a, TType b, string op = null)
        {
            if (a.K <= K.Unknown && b.K <= K.Unknown) return a.K == K.Unknown || b.K == K.Unknown ? Unknown : Null;
            if (a.K <= K.Unknown) return b.K == K.Null ? a : b;
            if (b.K <= K.Unknown) return a;
            if (a.IsString && b.IsString)
            {
                K k = a.K > b.K ? a.K : b.K; if (k == K.Char) k = K.VarChar; if (k == K.NChar) k = K.NVarChar;
                int len = op == "+" ? (a.Len < 0 || b.Len < 0 ? -1 : a.Len + b.Len) : (a.Len < 0 || b.Len < 0 ? -1 : Math.Max(a.Len, b.Len));
                return new TType(a.K == b.K ? a.K : k, len > 8000 ? -1 : len);
            }
            TType hi = a.K >= b.K ? a : b, lo = a.K >= b.K ? b : a;
            if (hi.K == K.Decimal && (lo.IsInt || lo.K == K.Decimal || lo.K == K.Money))
            {
                TType x = AsDec(a), y = AsDec(b);
                switch (op)
                {
                    case "*": return Dec(x.P + y.P + 1, x.S + y.S);
                    case "/": { int s = Math.Max(6, x.S + y.P + 1); return Dec(x.P - x.S + y.S + s, s); }
                    case "%": return Dec(Math.Min(x.P - x.S, y.P - y.S) + Math.Max(x.S, y.S), Math.Max(x.S, y.S));
                    case null: { int s = Math.Max(x.S, y.S); return Dec(Math.Max(x.P - x.S, y.P - y.S) + s, s); }
                    default: { int s = Math.Max(x.S, y.S); return Dec(Math.Max(x.P - x.S, y.P - y.S) + s + 1, s); }
                }
            }
            if (hi.K == K.Bit && op != null) return Int;   // bit in arithmetic counts as int
            return hi;
        }

        // ---------- values: SQLite keeps long, double, string (dates, GUIDs and text), byte[] ----------

        public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] dateForms = { "yyyyMMdd", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyyMMdd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFFK", "MM/dd/yyyy", "MM/dd/yyyy HH:mm:ss", "yyyy/MM/dd" };

        public static bool TryDate(object v, out DateTime d)
        {
            d = default;
            if (v is string s) return System.DateTime.TryParseExact(s.Trim(), dateForms, Inv, DateTimeStyles.None, out d) || System.DateTime.TryParse(s, Inv, DateTimeStyles.None, out d);
            if (v is long || v is double) { d = new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v, Inv)); return true; }
            return false;
        }

        public static string DateText(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);

        static object Fail(object v, TType to, bool tryMode)
        {
            if (tryMode) return null;
            if (to.K == K.Guid) throw new SqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
            if (to.IsDate) throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
            string src = v is string ? "nvarchar value '" + v + "'" : "value '" + v + "'";
            throw new SqlError(245, "Conversion failed when converting the " + src + " to data type " + to.K.ToString().ToLowerInvariant() + ".");
        }

        static string DateStyle(DateTime d, int style, TType from)
        {
            switch (style)
            {
                case 1: return d.ToString("MM/dd/yy", Inv);
                case 101: return d.ToString("MM/dd/yyyy", Inv);
                case 3: return d.ToString("dd/MM/yy", Inv);
                case 103: return d.ToString("dd/MM/yyyy", Inv);
                case 104: return d.ToString("dd.MM.yyyy", Inv);
                case 23: return d.ToString("yyyy-MM-dd", Inv);
                case 112: return d.ToString("yyyyMMdd", Inv);
                case 108: return d.ToString("HH:mm:ss", Inv);
                case 20: case 120: return d.ToString("yyyy-MM-dd HH:mm:ss", Inv);
                case 21: case 121: return from.K == K.Date ? d.ToString("yyyy-MM-dd", Inv) : d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);
                case 126: case 127: return d.ToString("yyyy-MM-ddTHH:mm:ss.fff", Inv);
                default: return from.K == K.Date ? d.ToString("yyyy-MM-dd", Inv) : d.ToString("MMM dd yyyy h:mmtt", Inv);
            }
        }

        // CAST / CONVERT / implicit conversion of a stored value to type `to`; `from` is the source's type when known.
        public static object Conv(object v, TType to, TType from = null, int style = 0, bool tryMode = false)
        {
            if (v == null || v is DBNull) return null;
            from = from ?? Unknown;
            switch (to.K)
            {
                case K.Bit:
                    if (v is long l0) return l0 != 0 ? 1L : 0L;
                    if (v is double d0) return d0 != 0 ? 1L : 0L;
                    if (v is string s0)
                    {
                        s0 = s0.Trim();
                        if (s0.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1L;
                        if (s0.Equals("false", StringComparison.OrdinalIgnoreCase)) return 0L;
                        if (long.TryParse(s0, NumberStyles.Integer, Inv, out long b0)) return b0 != 0 ? 1L : 0L;
                    }
                    return Fail(v, to, tryMode);
                case K.TinyInt: case K.SmallInt: case K.Int: case K.BigInt:
                    {
                        long r;
                        if (v is long l1) r = l1;
                        else if (v is double d1) r = (long)Math.Truncate(d1);
                        else if (v is string s1 && long.TryParse(s1.Trim(), NumberStyles.Integer, Inv, out long p1)) r = p1;
                        else if (v is string s2 && s2.Trim() == "") r = 0;
                        else if (v is string s3 && from.K == K.Decimal && decimal.TryParse(s3, NumberStyles.Float, Inv, out decimal m1)) r = (long)decimal.Truncate(m1);
                        else return Fail(v, to, tryMode);
                        long max = to.K == K.TinyInt ? 255 : to.K == K.SmallInt ? short.MaxValue : to.K == K.Int ? int.MaxValue : long.MaxValue;
                        long min = to.K == K.TinyInt ? 0 : to.K == K.SmallInt ? short.MinValue : to.K == K.Int ? int.MinValue : long.MinValue;
                        if (r > max || r < min) { if (tryMode) return null; throw new SqlError(8115, "Arithmetic overflow error converting expression to data type " + to.K.ToString().ToLowerInvariant() + "."); }
                        return r;
                    }
                case K.Decimal: case K.Money: case K.Real: case K.Float:
                    {
                        double r;
                        if (v is long l2) r = l2;
                        else if (v is double d2) r = d2;
                        else if (v is string s4 && double.TryParse(s4.Trim(), NumberStyles.Float, Inv, out double p2)) r = p2;
                        else if (v is string s5 && s5.Trim() == "" && to.K != K.Decimal) r = 0;
                        else { if (tryMode) return null; throw new SqlError(8114, "Error converting data type nvarchar to " + to.K.ToString().ToLowerInvariant() + "."); }
                        if (to.K == K.Decimal) r = Math.Round(r, Math.Min(to.S, 15), MidpointRounding.AwayFromZero);
                        return r;
                    }
                case K.Date: case K.DateTime: case K.DateTime2: case K.Time:
                    {
                        if (v is long && to.K == K.Date) return Fail(v, to, tryMode);
                        if (!TryDate(v, out DateTime d3)) return Fail(v, to, tryMode);
                        return to.K == K.Date ? d3.ToString("yyyy-MM-dd", Inv) : to.K == K.Time ? d3.ToString("HH:mm:ss.fff", Inv) : DateText(d3);
                    }
                case K.Guid:
                    if (v is byte[] g0 && g0.Length == 16) return new Guid(g0).ToString("D").ToUpperInvariant();
                    if (v is string s6 && System.Guid.TryParse(s6.Trim(), out Guid g1)) return g1.ToString("D").ToUpperInvariant();
                    return Fail(v, to, tryMode);
                case K.Char: case K.VarChar: case K.NChar: case K.NVarChar:
                    {
                        string s;
                        if (v is string sv)
                        {
                            s = sv;
                            if (from.IsDate && TryDate(sv, out DateTime d4)) s = DateStyle(d4, style, from);
                        }
                        else if (v is long l3) s = from.K == K.Decimal && from.S > 0 ? l3.ToString("F" + from.S, Inv) : l3.ToString(Inv);
                        else if (v is double d5) s = from.K == K.Decimal ? d5.ToString("F" + Math.Min(from.S, 15), Inv) : d5.ToString("R", Inv);
                        else if (v is byte[] b5) s = "0x" + Convert.ToHexString(b5);
                        else s = Convert.ToString(v, Inv);
                        int len = to.Len == 0 ? 30 : to.Len;
                        if (len > 0 && s.Length > len) s = s.Substring(0, len);
                        if ((to.K == K.Char || to.K == K.NChar) && s.Length < len) s = s.PadRight(len);
                        return s;
                    }
                case K.Binary: case K.VarBinary:
                    if (v is byte[]) return v;
                    if (v is string s7) return System.Text.Encoding.Unicode.GetBytes(s7);
                    return Fail(v, to, tryMode);
            }
            return v;
        }

        // Value-based type when the expression's type is not known.
        public static TType OfValue(object v)
        {
            switch (v)
            {
                case null: return Null;
                case long l: return l > int.MaxValue || l < int.MinValue ? BigInt : Int;
                case double _: return Float;
                case byte[] _: return new TType(K.VarBinary, -1);
                default: return NVarMax;
            }
        }
    }

    sealed class SqlError : Exception
    {
        public int Number, State = 1, Class = 16, Line = 1;
        public string Proc = "";
        public SqlError(int number, string message, int state = 1, int cls = 16) : base(message) { Number = number; State = state; Class = cls; }
    }
}
