// Stand-in for SQL Server: the T-SQL built-in functions SQLite lacks, registered on each SQLite connection.
using System;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Functions
    {
        static object N(object v) => v is DBNull ? null : v;

        static T Guard<T>(Func<T> f)
        {
            try { return f(); }
            catch (SqlError e) { Session.FuncError = e; throw; }
        }

        static DateTime D(object v)
        {
            if (!TType.TryDate(N(v), out var d)) throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
            return d;
        }

        public static void Register(SqliteConnection cn, Session s)
        {
            cn.CreateFunction("tsql_conv", (string t, object v, long tr, string from) => Guard(() => TType.Conv(N(v), TType.Parse(t), TType.Parse(from), tr != 0)), false);
            // + on operands whose types are not known until run time: text concatenates, numbers add
            cn.CreateFunction("tsql_add", (object a, object b) =>
            {
                a = N(a); b = N(b);
                if (a == null || b == null) return null;
                if (a is string x && b is string y) return x + y;
                if (a is long l && b is long m) return l + m;
                return (object)(Convert.ToDouble(a, CultureInfo.InvariantCulture) + Convert.ToDouble(b, CultureInfo.InvariantCulture));
            }, false);
            cn.CreateFunction("tsql_now", (long utc) => TType.DateText(utc != 0 ? DateTime.UtcNow : DateTime.Now), false);
            cn.CreateFunction("tsql_newid", () => Guid.NewGuid().ToString("D").ToUpperInvariant(), false);
            cn.CreateFunction("tsql_object_id", (string name, string type) =>
            {
                // Only the part after the last dot, stripped of brackets, is looked up. The number
                // returned is a hash of the upper-cased name masked to 30 bits, not an id kept in
                // a catalog as SQL Server's OBJECT_ID returns.
                var o = name == null ? null : s.Obj(name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']'));
                if (o == null || type != null && !type.Trim().Equals(o.Kind.ToString(), StringComparison.OrdinalIgnoreCase)) return null;
                return (object)(long)(o.Name.ToUpperInvariant().GetHashCode() & 0x3fffffff);
            }, false);
            cn.CreateFunction("tsql_datediff", (string part, object a, object b) => Guard<object>(() =>
            {
                if (N(a) == null || N(b) == null) return null;
                DateTime x = D(a), y = D(b);
                switch (part)
                {
                    case "year": case "yy": case "yyyy": return (long)(y.Year - x.Year);
                    case "month": case "mm": case "m": return (long)((y.Year - x.Year) * 12 + y.Month - x.Month);
                    case "hour": case "hh": return y.Ticks / TimeSpan.TicksPerHour - x.Ticks / TimeSpan.TicksPerHour;
                    case "minute": case "mi": case "n": return y.Ticks / TimeSpan.TicksPerMinute - x.Ticks / TimeSpan.TicksPerMinute;
                    case "second": case "ss": case "s": return y.Ticks / TimeSpan.TicksPerSecond - x.Ticks / TimeSpan.TicksPerSecond;
                    // Any part not matched above, such as week or quarter, counts whole days here,
                    // where SQL Server counts in that unit.
                    default: return (long)(y.Date - x.Date).Days;
                }
            }), false);
            cn.CreateFunction("tsql_dateadd", (string part, object n, object v) => Guard<object>(() =>
            {
                if (N(n) == null || N(v) == null) return null;
                DateTime d = D(v); int k = Convert.ToInt32(n, CultureInfo.InvariantCulture);
                switch (part)
                {
                    case "year": case "yy": case "yyyy": d = d.AddYears(k); break;
                    case "month": case "mm": case "m": d = d.AddMonths(k); break;
                    case "hour": case "hh": d = d.AddHours(k); break;
                    case "minute": case "mi": case "n": d = d.AddMinutes(k); break;
                    case "second": case "ss": case "s": d = d.AddSeconds(k); break;
                    default: d = d.AddDays(k); break;
                }
                return v is string str && str.Trim().Length == 10 ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : TType.DateText(d);
            }), false);
        }
    }
}
