// Stand-in for SQL Server: turns parsed T-SQL into SQLite SQL and works out the SQL Server type of every result column.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    sealed class Col
    {
        public string Name; public TType T; public bool Identity, NotNull; public string DefaultText; public Expr Default;
        public Col(string n, TType t) { Name = n; T = t; }
    }

    sealed class Scope
    {
        public Scope Parent;
        public List<(string Alias, string Table, List<Col> Cols)> Srcs = new List<(string, string, List<Col>)>();
        static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public Col Find(string[] parts)
        {
            for (var s = this; s != null; s = s.Parent)
                foreach (var src in s.Srcs)
                {
                    if (parts.Length == 2 && !Eq(src.Alias, parts[0]) && !Eq(src.Table, parts[0])) continue;
                    // The first column found by name wins, searching the nearest scope first and
                    // sources in FROM order. SQL Server instead rejects an unqualified name that
                    // matches columns of two sources, with error 209 (ambiguous column name).
                    var c = src.Cols?.FirstOrDefault(x => Eq(x.Name, parts[parts.Length - 1]));
                    if (c != null) return c;
                }
            return null;
        }
    }

    sealed class Emitter
    {
        readonly Session ses; readonly Frame fr;
        public readonly Dictionary<string, object> Binds = new Dictionary<string, object>();
        public Emitter(Session s, Frame f) { ses = s; fr = f; }

        public static string Q(string name) => "[" + name.Replace("]", "]]") + "]";
        public static string Str(string s) => "'" + s.Replace("'", "''") + "'";

        string Bind(string key, object v)
        {
            string p = "@" + key;
            Binds[p] = v ?? DBNull.Value;
            return p;
        }

        string Conv(string sql, TType to, TType from, bool tryMode = false)
            => "tsql_conv(" + Str(to.ToString()) + "," + sql + "," + (tryMode ? 1 : 0) + "," + Str(from.ToString()) + ")";

        // ---------------- queries ----------------
        public string Query(Query q, Scope parent, out List<Col> cols, bool forceAlias = false)
        {
            cols = null; var sb = new StringBuilder(); Scope first = null;
            for (int k = 0; k < q.Cores.Count; k++)
            {
                var c = q.Cores[k];
                string core = Core(c, parent, out var cc, out var sc, forceAlias && k == 0);
                if (k == 0) { cols = cc; first = sc; }
                else
                {
                    sb.Append(' ').Append(q.Ops[k - 1]).Append(' ');
                    if (cols != null && cc != null && cols.Count == cc.Count)
                        for (int j = 0; j < cols.Count; j++) cols[j] = new Col(cols[j].Name, TType.Common(cols[j].T, cc[j].T));
                }
                if (q.Cores.Count > 1 && c.Top != null) sb.Append("SELECT * FROM (").Append(core).Append(" LIMIT ").Append(E(c.Top, sc).S).Append(')');
                else sb.Append(core);
            }
            if (q.OrderBy.Count > 0)
            {
                var terms = new List<string>();
                foreach (var o in q.OrderBy)
                    terms.Add((q.Cores.Count > 1 && o.E is ColRef cr ? Q(cr.Parts.Last()) : OrderTerm(o.E, first)) + (o.Desc ? " DESC" : ""));
                sb.Append(" ORDER BY ").Append(string.Join(", ", terms));
            }
            if (q.Cores.Count == 1 && q.Cores[0].Top != null) sb.Append(" LIMIT ").Append(E(q.Cores[0].Top, first).S);
            return sb.ToString();
        }

        string OrderTerm(Expr e, Scope sc)
        {
            var r = E(e, sc);
            // COLLATE NOCASE stands in for SQL Server's case-insensitive collations, but SQLite's
            // NOCASE folds only the ASCII letters A to Z, so letters outside ASCII still compare
            // case-sensitively here.
            return r.T.IsString ? r.S + " COLLATE NOCASE" : r.S;
        }

        List<Col> SourceCols(Source s, out string sql, Scope parent)
        {
            if (s.Sub != null)
            {
                sql = "(" + Query(s.Sub, parent, out var sc) + ") AS " + Q(s.Alias ?? "_");
                return sc;
            }
            var o = ses.Obj(s.Table);
            sql = Q(s.Table) + (s.Alias != null ? " AS " + Q(s.Alias) : "");
            return o?.Cols;
        }

        public string Sources(List<Source> from, Scope sc)
        {
            var sqls = new List<string>();
            foreach (var s in from)
            {
                var cols = SourceCols(s, out string sql, sc.Parent);
                sc.Srcs.Add((s.Alias ?? s.Table, s.Table, cols));
                sqls.Add(sql);
            }
            var sb = new StringBuilder();
            for (int k = 0; k < from.Count; k++)
            {
                var s = from[k];
                if (k > 0) sb.Append(s.Join == "," || s.Join == null ? ", " : " " + s.Join + " ");
                sb.Append(sqls[k]);
                if (s.On != null) sb.Append(" ON ").Append(E(s.On, sc).S);
            }
            return sb.ToString();
        }

        string Core(Core c, Scope parent, out List<Col> cols, out Scope sc, bool forceAlias)
        {
            sc = new Scope { Parent = parent };
            string from = c.From.Count > 0 ? Sources(c.From, sc) : null;
            cols = new List<Col>(); var items = new List<string>();
            foreach (var it in c.Items)
            {
                if (it.E is Star st)
                {
                    foreach (var src in sc.Srcs)
                    {
                        if (st.Qual != null && !string.Equals(st.Qual, src.Alias, StringComparison.OrdinalIgnoreCase) && !string.Equals(st.Qual, src.Table, StringComparison.OrdinalIgnoreCase)) continue;
                        if (src.Cols == null) { items.Add(Q(src.Alias) + ".*"); cols = null; continue; }
                        foreach (var col in src.Cols)
                        {
                            items.Add(Q(src.Alias) + "." + Q(col.Name) + " AS " + Q(forceAlias ? "__c" + items.Count : col.Name));
                            cols?.Add(new Col(col.Name, col.T));
                        }
                    }
                    continue;
                }
                var r = E(it.E, sc);
                string name = it.Alias ?? (it.E is ColRef cr ? cr.Parts.Last() : "");
                if (forceAlias) items.Add(r.S + " AS " + Q("__c" + items.Count));
                else items.Add(r.S + (name != "" ? " AS " + Q(name) : ""));
                cols?.Add(new Col(name, r.T.K == K.Null ? TType.Int : r.T));
            }
            var sb = new StringBuilder("SELECT ");
            if (c.Distinct) sb.Append("DISTINCT ");
            sb.Append(string.Join(", ", items));
            if (from != null) sb.Append(" FROM ").Append(from);
            if (c.Where != null) sb.Append(" WHERE ").Append(E(c.Where, sc).S);
            var scope = sc;
            if (c.GroupBy.Count > 0) sb.Append(" GROUP BY ").Append(string.Join(", ", c.GroupBy.Select(g => OrderTerm(g, scope))));
            if (c.Having != null) sb.Append(" HAVING ").Append(E(c.Having, sc).S);
            return sb.ToString();
        }

        // ---------------- expressions ----------------
        public (string S, TType T) E(Expr e, Scope sc)
        {
            switch (e)
            {
                case Lit l:
                    switch (l.V)
                    {
                        case null: return ("NULL", TType.Null);
                        // An integer literal outside the int range is typed bigint here, whereas
                        // SQL Server types such a constant as decimal; for example, 3000000000 is
                        // numeric(10,0) there.
                        case long v: return (v.ToString(TType.Inv), v > int.MaxValue || v < int.MinValue ? TType.BigInt : TType.Int);
                        case decimal d:
                            {
                                string txt = l.Text.TrimStart('-'); int dot = txt.IndexOf('.');
                                int s = dot < 0 ? 0 : txt.Length - dot - 1, p = Math.Max(txt.Replace(".", "").TrimStart('0').Length, s);
                                return (l.Text, new TType(K.Decimal, 0, Math.Max(p, 1), s));
                            }
                        case double f: return (l.Text, TType.Float);
                        case string str: return (Str(str), new TType(l.N ? K.NVarChar : K.VarChar, Math.Max(1, str.Length)));
                    }
                    break;
                case VarRef vr: return Var(vr.Name);
                case ColRef cr:
                    {
                        var col = sc?.Find(cr.Parts);
                        string s = cr.Parts.Length == 2 ? Q(cr.Parts[0]) + "." + Q(cr.Parts[1]) : Q(cr.Parts[0]);
                        return (s, col?.T ?? TType.Unknown);
                    }
                case Func f: return Fn(f, sc);
                case Bin b: return BinE(b, sc);
                case Un u:
                    {
                        var x = E(u.E, sc);
                        return ("(" + (u.Op == "NOT" ? "NOT " : u.Op) + x.S + ")", u.Op == "NOT" ? TType.Bool : x.T);
                    }
                case IsNullE n: return ("(" + E(n.E, sc).S + (n.Not ? " IS NOT NULL)" : " IS NULL)"), TType.Bool);
                case InE ie:
                    {
                        var x = E(ie.E, sc);
                        string list;
                        if (ie.Sub != null) list = Query(ie.Sub, sc, out _);
                        else list = string.Join(", ", ie.Items.Select(it => { var y = E(it, sc); return Coerce(y, x.T); }));
                        string left = x.T.IsString ? "(" + x.S + " COLLATE NOCASE)" : x.S;
                        return ("(" + left + (ie.Not ? " NOT IN (" : " IN (") + list + "))", TType.Bool);
                    }
                case Between bt:
                    {
                        var x = E(bt.E, sc); var lo = E(bt.Lo, sc); var hi = E(bt.Hi, sc);
                        string col = x.T.IsString ? " COLLATE NOCASE" : "";
                        return ("(" + x.S + col + (bt.Not ? " NOT BETWEEN " : " BETWEEN ") + Coerce(lo, x.T) + " AND " + Coerce(hi, x.T) + ")", TType.Bool);
                    }
                case Like lk:
                    {
                        string s = "(" + E(lk.E, sc).S + (lk.Not ? " NOT LIKE " : " LIKE ") + E(lk.P, sc).S;
                        if (lk.Esc != null) s += " ESCAPE " + E(lk.Esc, sc).S;
                        return (s + ")", TType.Bool);
                    }
                case Exists ex: return ("EXISTS (" + Query(ex.Sub, sc, out _) + ")", TType.Bool);
                case SubQ sq:
                    {
                        string s = Query(sq.Sub, sc, out var cols);
                        return ("(" + s + ")", cols != null && cols.Count > 0 ? cols[0].T : TType.Unknown);
                    }
                case Case ce:
                    {
                        var sb = new StringBuilder("CASE"); TType t = TType.Null;
                        foreach (var w in ce.Whens)
                        {
                            string cond = ce.Operand != null ? BinE(new Bin { Op = "=", L = ce.Operand, R = w.W }, sc).S : E(w.W, sc).S;
                            var r = E(w.T, sc); t = TType.Common(t, r.T);
                            sb.Append(" WHEN ").Append(cond).Append(" THEN ").Append(r.S);
                        }
                        if (ce.Else != null) { var r = E(ce.Else, sc); t = TType.Common(t, r.T); sb.Append(" ELSE ").Append(r.S); }
                        return (sb.Append(" END").ToString(), t);
                    }
                case Cast c:
                    {
                        var x = E(c.E, sc);
                        return (Conv(x.S, c.To, x.T, c.Try), c.To);
                    }
                case Star _: return ("*", TType.Unknown);
            }
            throw new SqlError(40000, "Expression not supported by this stand-in.");
        }

        (string S, TType T) Var(string name)
        {
            string u = name.ToUpperInvariant();
            switch (u)
            {
                case "@@ROWCOUNT": return (Bind("__rowcount", fr.RowCount), TType.Int);
                case "@@IDENTITY": return (Bind("__identity", ses.Identity), TType.Identity);
                case "@@TRANCOUNT": return (Bind("__trancount", (long)ses.TranCount), TType.Int);
            }
            if (!fr.Vars.TryGetValue(name, out var v)) throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
            var sbn = new StringBuilder("v_");
            foreach (char ch in name.TrimStart('@')) sbn.Append(char.IsLetterOrDigit(ch) && ch < 128 ? ch : '_');
            sbn.Append('_').Append(v.Id);
            return (Bind(sbn.ToString(), v.V), v.T);
        }

        // Implicit conversion of a character operand to the other operand's type, as SQL Server does.
        string Coerce((string S, TType T) x, TType to)
        {
            if ((x.T.IsString || x.T.K == K.Unknown && !(to.IsString)) && (to.IsNumeric || to.IsDate || to.K == K.Guid))
                return Conv(x.S, to, x.T);
            if (x.T.IsDate && to.IsDate && to.K > x.T.K) return Conv(x.S, to, x.T);
            return x.S;
        }

        (string S, TType T) BinE(Bin b, Scope sc)
        {
            if (b.Op == "AND" || b.Op == "OR") return ("(" + E(b.L, sc).S + " " + b.Op + " " + E(b.R, sc).S + ")", TType.Bool);
            var l = E(b.L, sc); var r = E(b.R, sc);
            switch (b.Op)
            {
                case "=": case "<>": case "<": case ">": case "<=": case ">=":
                    {
                        string ls = l.S, rs = r.S;
                        if (l.T.Known && r.T.Known && !(l.T.IsString && r.T.IsString)) { ls = Coerce(l, r.T); rs = Coerce(r, l.T); }
                        bool text = l.T.IsString || r.T.IsString || l.T.K == K.Guid || r.T.K == K.Guid;
                        return ("(" + ls + " " + b.Op + " " + rs + (text ? " COLLATE NOCASE" : "") + ")", TType.Bool);
                    }
                case "+":
                    if (l.T.IsString && r.T.IsString) return ("(" + l.S + " || " + r.S + ")", TType.Common(l.T, r.T, "+"));
                    if (l.T.IsString && !r.T.Known || r.T.IsString && !l.T.Known || !l.T.Known && !r.T.Known)
                        return ("tsql_add(" + l.S + ", " + r.S + ")", l.T.Known ? l.T : r.T);
                    if (l.T.IsDate && r.T.IsNumeric) return ("tsql_dateadd('day', " + r.S + ", " + l.S + ")", l.T);
                    goto default;
                default:
                    return Round("(" + l.S + " " + b.Op + " " + r.S + ")", TType.Common(l.T, r.T, b.Op));
            }
        }

        // SQLite keeps decimals as REAL: decimal results are rounded to their scale, as SQL Server's exact arithmetic gives them.
        static (string, TType) Round(string sql, TType t) => (t.K == K.Decimal ? "round(" + sql + ", " + t.S + ")" : sql, t);

        static TType StrOf(TType t) => t.IsString ? t : new TType(K.VarChar, t.Len == 0 ? 30 : t.Len);

        (string S, TType T) Fn(Func f, Scope sc)
        {
            var a = f.Args.Select(x => E(x, sc)).ToList();
            string A(int k) => a[k].S;
            TType T0 = a.Count > 0 ? a[0].T : TType.Unknown;
            string all = string.Join(", ", a.Select(x => x.S));
            switch (f.Name)
            {
                case "ISNULL": return ("ifnull(" + A(0) + ", " + Coerce(a[1], T0) + ")", T0.Known ? T0 : a[1].T);
                case "COALESCE": return ("coalesce(" + all + ")", a.Aggregate(TType.Null, (t, x) => TType.Common(t, x.T)));
                case "NULLIF": return ("nullif(" + A(0) + ", " + Coerce(a[1], T0) + ")", T0);
                case "IIF": return ("(CASE WHEN " + A(0) + " THEN " + A(1) + " ELSE " + A(2) + " END)", TType.Common(a[1].T, a[2].T));
                case "LEN": return ("length(rtrim(" + A(0) + "))", TType.Int);
                case "SUBSTRING": return ("substr(" + all + ")", StrOf(T0));
                case "UPPER": case "LOWER": case "LTRIM": case "RTRIM": case "TRIM": case "REPLACE":
                    return (f.Name.ToLowerInvariant() + "(" + all + ")", StrOf(T0));
                case "ABS": return ("abs(" + A(0) + ")", T0);
                // SQLite's round takes a negative length as 0, so ROUND(1234.5, -1) gives 1235.0
                // here but 1230.0 in SQL Server.
                case "ROUND": return ("round(" + A(0) + ", " + A(1) + ")", T0);
                case "GETDATE": case "SYSDATETIME": return ("tsql_now(0)", TType.DateTime);
                case "GETUTCDATE": case "SYSUTCDATETIME": return ("tsql_now(1)", TType.DateTime);
                case "NEWID": return ("tsql_newid()", TType.Guid);
                case "SCOPE_IDENTITY": return (Bind("__scope_identity", fr.ScopeIdentity), TType.Identity);
                case "OBJECT_ID": return ("tsql_object_id(" + A(0) + ", " + (a.Count > 1 ? A(1) : "NULL") + ")", TType.Int);
                case "DATEDIFF": return ("tsql_datediff(" + all + ")", TType.Int);
                case "DATEADD": return ("tsql_dateadd(" + all + ")", a[2].T.IsDate ? a[2].T : TType.DateTime);
                case "COUNT": case "COUNT_BIG":
                    return ("count(" + (f.StarArg ? "*" : (f.Distinct ? "DISTINCT " : "") + all) + ")", f.Name == "COUNT" ? TType.Int : TType.BigInt);
                case "SUM": case "AVG":
                    {
                        // A bit argument is accepted and typed int here, while SQL Server refuses
                        // SUM and AVG on a bit column.
                        TType t = T0.K == K.Decimal ? new TType(K.Decimal, 0, 38, f.Name == "AVG" ? Math.Max(T0.S, 6) : T0.S)
                            : T0.K == K.Bit ? TType.Int : T0;
                        return Round(f.Name.ToLowerInvariant() + "(" + (f.Distinct ? "DISTINCT " : "") + all + ")", t);
                    }
                case "MIN": case "MAX": return (f.Name.ToLowerInvariant() + "(" + all + ")", T0);
            }
            // Any other function is passed to SQLite under its lower-case name. It runs only where
            // the SQLite connection has a function of that name, and its result type is left
            // unknown.
            return (f.Name.ToLowerInvariant() + "(" + all + ")", TType.Unknown);
        }

        // ---------------- data changes ----------------
        public string Insert(InsertS s, ObjInfo o)
        {
            var tcols = o?.Cols;
            Col ColOf(string n) => tcols?.FirstOrDefault(c => string.Equals(c.Name, n, StringComparison.OrdinalIgnoreCase));
            var names = s.Cols ?? tcols?.Where(c => !c.Identity).Select(c => c.Name).ToList();
            var scope = new Scope();
            if (s.Rows != null)
            {
                if (names == null) throw new SqlError(208, "Invalid object name '" + s.Table + "'.");
                var rows = s.Rows.Select(r =>
                {
                    // This check raises error 110 whichever side is longer. SQL Server reports 110
                    // only when values outnumber columns, and error 109 when columns outnumber
                    // values.
                    if (r.Count != names.Count) throw new SqlError(110, "There are fewer columns in the INSERT statement than values specified in the VALUES clause.");
                    return r.Select((x, k) => { var col = ColOf(names[k]); var v = E(x, scope); return col == null ? v.S : Conv(v.S, col.T, v.T); }).ToList();
                }).ToList();
                return InsertSql(s.Table, names, rows, tcols);
            }
            string q = Query(s.Q, null, out var qc, true);
            if (names == null || qc == null || qc.Count != names.Count)
                return "INSERT INTO " + Q(s.Table) + (s.Cols != null ? " (" + string.Join(", ", s.Cols.Select(Q)) + ")" : "") + " " + q;
            var sel = names.Select((n, k) => { var col = ColOf(n); string x = Q("__c" + k); return col == null ? x : Conv(x, col.T, qc[k].T); }).ToList();
            var dflt = Defaults(names, tcols);
            return "INSERT INTO " + Q(s.Table) + " (" + string.Join(", ", names.Concat(dflt.Keys).Select(Q)) + ") SELECT "
                + string.Join(", ", sel.Concat(dflt.Values)) + " FROM (" + q + ")";
        }

        Dictionary<string, string> Defaults(List<string> names, List<Col> tcols)
        {
            var d = new Dictionary<string, string>();
            if (tcols == null) return d;
            foreach (var c in tcols)
                if (c.Default != null && !names.Any(n => string.Equals(n, c.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    var v = E(c.Default, new Scope());
                    d[c.Name] = Conv(v.S, c.T, v.T);
                }
            return d;
        }

        string InsertSql(string table, List<string> names, List<List<string>> rows, List<Col> tcols)
        {
            var dflt = Defaults(names, tcols);
            var all = names.Concat(dflt.Keys).ToList();
            return "INSERT INTO " + Q(table) + " (" + string.Join(", ", all.Select(Q)) + ") VALUES "
                + string.Join(", ", rows.Select(r => "(" + string.Join(", ", r.Concat(dflt.Values)) + ")"));
        }

        public string Update(UpdateS s, Session ses)
        {
            var o = ses.Obj(s.Table); var sc = new Scope();
            sc.Srcs.Add((s.Table, s.Table, o?.Cols));
            var sets = s.Sets.ToList().Select(st =>
            {
                var col = o?.Cols.FirstOrDefault(c => string.Equals(c.Name, st.Col, StringComparison.OrdinalIgnoreCase));
                var v = E(st.E, sc);
                return Q(st.Col) + " = " + (col == null ? v.S : Conv(v.S, col.T, v.T));
            });
            return "UPDATE " + Q(s.Table) + " SET " + string.Join(", ", sets) + (s.Where != null ? " WHERE " + E(s.Where, sc).S : "");
        }

        public string Delete(DeleteS s, Session ses)
        {
            var sc = new Scope(); sc.Srcs.Add((s.Table, s.Table, ses.Obj(s.Table)?.Cols));
            return "DELETE FROM " + Q(s.Table) + (s.Where != null ? " WHERE " + E(s.Where, sc).S : "");
        }
    }
}
