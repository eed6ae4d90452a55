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

        static long Floor(DateTime d, long unit) => d.Ticks / unit;

        public static void Register(SqliteConnection cn, Session s)
        {
            cn.CreateFunction("tsql_conv", (string t, object v, object style, long tr, string from) => Guard(() =>
                TType.Conv(N(v), TType.Parse(t), TType.Parse(from), N(style) == null ? 0 : Convert.ToInt32(style, CultureInfo.InvariantCulture), tr != 0)), false);
            cn.CreateFunction("tsql_add", (object a, object b) =>
            {
                a = N(a); b = N(b);
                if (a == null || b == null) return null;
                if (a is string x && b is string y) return x + y;
                if (a is long l && b is long m) return l + m;
                return (object)(Convert.ToDouble(a, CultureInfo.InvariantCulture) + Convert.ToDouble(b, CultureInfo.InvariantCulture));
            }, false);
            cn.CreateFunction("tsql_xor", (long a, long b) => a ^ b, true);
            cn.CreateFunction("tsql_now", (long utc) => TType.DateText(utc != 0 ? DateTime.UtcNow : DateTime.Now), false);
            cn.CreateFunction("tsql_newid", () => Guid.NewGuid().ToString("D").ToUpperInvariant(), false);
            cn.CreateFunction("tsql_object_id", (string name, string type) =>
            {
                if (name == null) return null;
                var parts = name.Split('.'); string n = parts[parts.Length - 1].Trim().Trim('[', ']');
                var o = s.Obj(n);
                if (o == null) return null;
                if (type != null && !(type.Trim().Equals(o.Kind.ToString(), StringComparison.OrdinalIgnoreCase) || o.Kind == 'U' && type.Trim().Equals("u", StringComparison.OrdinalIgnoreCase))) return null;
                return (object)(long)(o.Name.ToUpperInvariant().GetHashCode() & 0x3fffffff);
            }, false);
            cn.CreateFunction("tsql_datediff", (string part, object a, object b) => Guard<object>(() =>
            {
                if (N(a) == null || N(b) == null) return null;
                DateTime x = D(a), y = D(b);
                switch (part)
                {
                    case "year": case "yy": case "yyyy": return (long)(y.Year - x.Year);
                    case "quarter": case "qq": case "q": return (long)((y.Year - x.Year) * 4 + (y.Month - 1) / 3 - (x.Month - 1) / 3);
                    case "month": case "mm": case "m": return (long)((y.Year - x.Year) * 12 + y.Month - x.Month);
                    case "week": case "wk": case "ww": return (long)((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).Days / 7);
                    case "hour": case "hh": return Floor(y, TimeSpan.TicksPerHour) - Floor(x, TimeSpan.TicksPerHour);
                    case "minute": case "mi": case "n": return Floor(y, TimeSpan.TicksPerMinute) - Floor(x, TimeSpan.TicksPerMinute);
                    case "second": case "ss": case "s": return Floor(y, TimeSpan.TicksPerSecond) - Floor(x, TimeSpan.TicksPerSecond);
                    case "millisecond": case "ms": return Floor(y, TimeSpan.TicksPerMillisecond) - Floor(x, TimeSpan.TicksPerMillisecond);
                    default: return (long)(y.Date - x.Date).Days;
                }
            }), false);
            cn.CreateFunction("tsql_dateadd", (string part, object n, object v) => Guard<object>(() =>
            {
                if (N(n) == null || N(v) == null) return null;
                DateTime d = D(v); double k = Convert.ToDouble(n, CultureInfo.InvariantCulture); int i = (int)k;
                switch (part)
                {
                    case "year": case "yy": case "yyyy": d = d.AddYears(i); break;
                    case "quarter": case "qq": case "q": d = d.AddMonths(3 * i); break;
                    case "month": case "mm": case "m": d = d.AddMonths(i); break;
                    case "week": case "wk": case "ww": d = d.AddDays(7 * i); break;
                    case "hour": case "hh": d = d.AddHours(i); break;
                    case "minute": case "mi": case "n": d = d.AddMinutes(i); break;
                    case "second": case "ss": case "s": d = d.AddSeconds(i); break;
                    case "millisecond": case "ms": d = d.AddMilliseconds(i); break;
                    default: d = d.AddDays(i); break;
                }
                return v is string str && str.Trim().Length == 10 ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : TType.DateText(d);
            }), false);
            cn.CreateFunction("tsql_datepart", (string part, object v) => Guard<object>(() =>
            {
                if (N(v) == null) return null;
                DateTime d = D(v);
                switch (part)
                {
                    case "year": case "yy": case "yyyy": return (long)d.Year;
                    case "quarter": case "qq": case "q": return (long)((d.Month - 1) / 3 + 1);
                    case "month": case "mm": case "m": return (long)d.Month;
                    case "dayofyear": case "dy": case "y": return (long)d.DayOfYear;
                    case "weekday": case "dw": return (long)d.DayOfWeek + 1;
                    case "hour": case "hh": return (long)d.Hour;
                    case "minute": case "mi": case "n": return (long)d.Minute;
                    case "second": case "ss": case "s": return (long)d.Second;
                    case "millisecond": case "ms": return (long)d.Millisecond;
                    default: return (long)d.Day;
                }
            }), false);
            cn.CreateFunction("tsql_eomonth", (object v) => Guard<object>(() =>
            {
                if (N(v) == null) return null;
                var d = D(v); return new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month)).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }), false);
            cn.CreateFunction("tsql_replicate", (string t, long n) => t == null ? null : n <= 0 ? "" : new System.Text.StringBuilder().Insert(0, t, (int)n).ToString(), true);
            cn.CreateFunction("tsql_ceiling", (object v) => N(v) is double d ? Math.Ceiling(d) : N(v), true);
            cn.CreateFunction("tsql_floor", (object v) => N(v) is double d ? Math.Floor(d) : N(v), true);
            cn.CreateFunction("tsql_power", (double x, double y) => Math.Pow(x, y), true);
            cn.CreateFunction("tsql_sqrt", (double x) => Math.Sqrt(x), true);
            cn.CreateFunction("tsql_isnumeric", (object v) => N(v) is string t ? (double.TryParse(t, NumberStyles.Any, CultureInfo.InvariantCulture, out _) ? 1L : 0L) : N(v) == null ? 0L : 1L, true);
        }
    }
}
