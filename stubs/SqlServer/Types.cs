// Stand-in for SQL Server: the T-SQL data types, how SQLite stores them, and the conversions between them.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    // Ordered by SQL Server's data type precedence (higher wins in expressions).
    enum K { Null, Bool, Unknown, Char, VarChar, NChar, NVarChar, Guid, Bit, Int, BigInt, Decimal, Float, Date, DateTime }

    sealed class TType
    {
        public K K; public int Len; public int P, S;   // Len: characters, -1 = max, 0 = not given
        public TType(K k, int len = 0, int p = 0, int s = 0) { K = k; Len = len; P = p; S = s; }

        public static readonly TType Null = new TType(K.Null), Bool = new TType(K.Bool), Unknown = new TType(K.Unknown),
            Int = new TType(K.Int), BigInt = new TType(K.BigInt), Bit = new TType(K.Bit), Float = new TType(K.Float),
            DateTime = new TType(K.DateTime), Date = new TType(K.Date), Guid = new TType(K.Guid),
            NVarChar = new TType(K.NVarChar, 4000), NVarMax = new TType(K.NVarChar, -1), Identity = new TType(K.Decimal, 0, 38, 0);

        public bool IsString => K >= K.Char && K <= K.NVarChar;
        public bool IsInt => K >= K.Bit && K <= K.BigInt;
        public bool IsNumeric => K >= K.Bit && K <= K.Float;
        public bool IsDate => K >= K.Date;
        public bool Known => K > K.Unknown;

        public override string ToString() =>
            K == K.Decimal ? "decimal(" + P + "," + S + ")"
            : IsString ? K.ToString().ToLowerInvariant() + (Len == 0 ? "" : "(" + (Len < 0 ? "max" : Len.ToString()) + ")")
            : K == K.Guid ? "uniqueidentifier" : K <= K.Unknown ? "sql_variant" : K.ToString().ToLowerInvariant();

        // Column affinity in the SQLite file; text compares case-insensitively as SQL Server's default collation does.
        public string Affinity => IsInt ? "INTEGER" : IsNumeric ? "REAL" : "TEXT COLLATE NOCASE";

        static readonly ConcurrentDictionary<string, TType> cache = new ConcurrentDictionary<string, TType>();
        static readonly Regex rx = new Regex(@"^\s*\[?([a-z0-9_]+)\]?\s*(?:\(\s*(max|\d+)\s*(?:,\s*(\d+)\s*)?\))?\s*$", RegexOptions.IgnoreCase);

        public static TType Parse(string text) => cache.GetOrAdd(text, t =>
        {
            var m = rx.Match(t);
            string n = m.Success ? m.Groups[1].Value.ToLowerInvariant() : "";
            int a = m.Groups[2].Success ? (m.Groups[2].Value.ToLowerInvariant() == "max" ? -1 : int.Parse(m.Groups[2].Value)) : 0;
            int b = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0;
            switch (n)
            {
                // smallint and tinyint become int, checked only against int bounds; SQL Server
                // gives them narrower ranges, -32768 to 32767 and 0 to 255.
                case "int": case "smallint": case "tinyint": return Int;
                case "bigint": return BigInt;
                case "bit": return Bit;
                case "decimal": case "numeric": return new TType(K.Decimal, 0, a == 0 ? 18 : a, b);
                case "money": return new TType(K.Decimal, 0, 19, 4);
                case "float": case "real": return Float;
                case "date": return Date;
                // datetime2 and smalldatetime become datetime here, kept to three fractional
                // digits, unlike SQL Server's seven digits and whole minutes for them.
                case "datetime": case "datetime2": case "smalldatetime": return DateTime;
                case "uniqueidentifier": return Guid;
                case "char": return new TType(K.Char, a == 0 ? 1 : a);
                case "varchar": return new TType(K.VarChar, a);
                case "nchar": return new TType(K.NChar, a == 0 ? 1 : a);
                case "nvarchar": return new TType(K.NVarChar, a);
                case "sql_variant": return Unknown;
            }
            throw new SqlError(2715, "Column, parameter, or variable: cannot find data type " + t + ".");
        });

        static TType AsDec(TType t) => t.K == K.Decimal ? t : new TType(K.Decimal, 0, t.K == K.BigInt ? 19 : 10, 0);

        static TType Dec(int p, int s)
        {
            if (p > 38) { s = Math.Max(s - (p - 38), Math.Min(s, 6)); p = 38; }
            return new TType(K.Decimal, 0, p, Math.Min(s, 28));
        }

        // Result type of CASE, UNION, COALESCE (op null) and of arithmetic on mixed operands.
        public static TType Common(TType a, TType b, string op = null)
        {
            if (a.K <= K.Unknown && b.K <= K.Unknown) return a.K == K.Unknown || b.K == K.Unknown ? Unknown : Null;
            if (a.K <= K.Unknown) return b.K == K.Null ? a : b;
            if (b.K <= K.Unknown) return a;
            if (a.IsString && b.IsString)
            {
                K k = a.K > b.K ? a.K : b.K; if (k == K.Char) k = K.VarChar; if (k == K.NChar) k = K.NVarChar;
                int len = a.Len < 0 || b.Len < 0 ? -1 : op == "+" ? a.Len + b.Len : Math.Max(a.Len, b.Len);
                return new TType(a.K == b.K ? a.K : k, len > 8000 ? -1 : len);
            }
            TType hi = a.K >= b.K ? a : b, lo = a.K >= b.K ? b : a;
            if (hi.K == K.Decimal && (lo.IsInt || lo.K == K.Decimal))
            {
                TType x = AsDec(a), y = AsDec(b); int s = Math.Max(x.S, y.S);
                switch (op)
                {
                    case "*": return Dec(x.P + y.P + 1, x.S + y.S);
                    case "/": { int sd = Math.Max(6, x.S + y.P + 1); return Dec(x.P - x.S + y.S + sd, sd); }
                    case null: return Dec(Math.Max(x.P - x.S, y.P - y.S) + s, s);
                    // The % operator lands here with the plus/minus rule; SQL Server gives a
                    // modulo result precision min(p1-s1, p2-s2) + max(s1, s2).
                    default: return Dec(Math.Max(x.P - x.S, y.P - y.S) + s + 1, s);
                }
            }
            if (hi.K == K.Bit && op != null) return Int;   // bit in arithmetic counts as int
            return hi;
        }

        // ---------- values: SQLite keeps long, double and string (dates, GUIDs and text) ----------

        public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] dateForms = { "yyyyMMdd", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm" };

        public static bool TryDate(object v, out DateTime d)
        {
            d = default;
            if (v is string s) return System.DateTime.TryParseExact(s.Trim(), dateForms, Inv, DateTimeStyles.None, out d) || System.DateTime.TryParse(s, Inv, DateTimeStyles.None, out d);
            if (v is long || v is double) { d = new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v, Inv)); return true; }
            return false;
        }

        /// <summary>
        /// Milliseconds are kept as given; SQL Server's datetime rounds them to .000, .003 or .007,
        /// so .001 becomes .000 there.
        /// </summary>
        public static string DateText(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);

        static object Fail(object v, TType to, bool tryMode)
        {
            if (tryMode) return null;
            if (to.K == K.Guid) throw new SqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
            if (to.IsDate) throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
            throw new SqlError(245, "Conversion failed when converting the value '" + v + "' to data type " + to + ".");
        }

        // CAST / CONVERT / implicit conversion of a stored value to type `to`; `from` is the source's type when known.
        public static object Conv(object v, TType to, TType from = null, bool tryMode = false)
        {
            if (v == null || v is DBNull) return null;
            from = from ?? Unknown;
            string str = (v as string)?.Trim();
            switch (to.K)
            {
                case K.Bit:
                    if (v is long || v is double) return Convert.ToDouble(v, Inv) != 0 ? 1L : 0L;
                    if (str != null && str.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1L;
                    if (str != null && str.Equals("false", StringComparison.OrdinalIgnoreCase)) return 0L;
                    if (long.TryParse(str, NumberStyles.Integer, Inv, out long b0)) return b0 != 0 ? 1L : 0L;
                    return Fail(v, to, tryMode);
                case K.Int: case K.BigInt:
                    {
                        long r;
                        if (v is long l1) r = l1;
                        else if (v is double d1) r = (long)Math.Truncate(d1);
                        else if (long.TryParse(str, NumberStyles.Integer, Inv, out long p1)) r = p1;
                        else if (str == "") r = 0;
                        else return Fail(v, to, tryMode);
                        if (to.K == K.Int && (r > int.MaxValue || r < int.MinValue))
                        {
                            if (tryMode) return null;
                            throw new SqlError(8115, "Arithmetic overflow error converting expression to data type int.");
                        }
                        return r;
                    }
                case K.Decimal: case K.Float:
                    {
                        double r;
                        if (v is long l2) r = l2;
                        else if (v is double d2) r = d2;
                        else if (double.TryParse(str, NumberStyles.Float, Inv, out double p2)) r = p2;
                        else { if (tryMode) return null; throw new SqlError(8114, "Error converting data type nvarchar to " + to.K.ToString().ToLowerInvariant() + "."); }
                        if (to.K != K.Decimal) return r;
                        // Decimals are held as double here (about 15 significant digits), and 1e27
                        // or more skips rounding; SQL Server decimal is exact to 38 digits.
                        return Math.Abs(r) < 1e27 ? (double)Math.Round((decimal)r, Math.Min(to.S, 28), MidpointRounding.AwayFromZero) : r;
                    }
                case K.Date: case K.DateTime:
                    // Converting int to date fails here with error 241, or gives null in try mode;
                    // SQL Server refuses it with error 529, even under TRY_CAST.
                    if (v is long && to.K == K.Date || !TryDate(v, out DateTime d3)) return Fail(v, to, tryMode);
                    return to.K == K.Date ? d3.ToString("yyyy-MM-dd", Inv) : DateText(d3);
                case K.Guid:
                    if (System.Guid.TryParse(str, out Guid g1)) return g1.ToString("D").ToUpperInvariant();
                    return Fail(v, to, tryMode);
                case K.Char: case K.VarChar: case K.NChar: case K.NVarChar:
                    {
                        // Float text uses round-trip digits here (0.1+0.2 gives
                        // 0.30000000000000004); SQL Server's default CAST to varchar gives at most
                        // 6 digits, 0.3.
                        string s = v is string sv ? sv
                            : v is long l3 ? (from.K == K.Decimal && from.S > 0 ? l3.ToString("F" + from.S, Inv) : l3.ToString(Inv))
                            : from.K == K.Decimal ? ((double)v).ToString("F" + Math.Min(from.S, 15), Inv) : ((double)v).ToString("R", Inv);
                        // Unsized text gets 30, as in SQL Server's CAST, but declarations get 30
                        // too where SQL Server uses 1.
                        int len = to.Len == 0 ? 30 : to.Len;
                        if (len > 0 && s.Length > len) s = s.Substring(0, len);
                        if ((to.K == K.Char || to.K == K.NChar) && s.Length < len) s = s.PadRight(len);
                        return s;
                    }
            }
            return v;
        }

        // Value-based type when the expression's type is not known.
        public static TType OfValue(object v) =>
            v == null ? Null : v is long l ? (l > int.MaxValue || l < int.MinValue ? BigInt : Int) : v is double ? Float : NVarMax;
    }

    sealed class SqlError : Exception
    {
        public int Number, State = 1, Class = 16, Line;
        public string Proc = "";
        public SqlError(int number, string message, int state = 1, int cls = 16) : base(message) { Number = number; State = state; Class = cls; }
    }
}
