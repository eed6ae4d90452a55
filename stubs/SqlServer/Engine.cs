// Stand-in for SQL Server: databases as SQLite files, the catalog of tables/views/procedures, and the T-SQL interpreter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Emulates SQL Server on SQLite: each database is a SQLite file, and a per-database
    /// __tsql_objects table keeps the T-SQL source of tables, views and procedures. Session.Use
    /// reparses that source once per Db to rebuild the in-memory catalog. Session.Batch splits text
    /// on GO, parses it and runs each statement through Exec. Exec maps SQLite failures to SQL
    /// Server error numbers and messages. Procedures are interpreted from their parsed statements
    /// on each call.
    /// </summary>
    sealed class ObjInfo { public string Name; public char Kind; public List<Col> Cols; public CreateProcS Proc; }
    sealed class Var { static int next; public readonly int Id = Interlocked.Increment(ref next); public TType T; public object V; }
    sealed class Arg { public string Name; public TType T; public object V; public bool Out, IsDefault; }

    sealed class Frame
    {
        public Dictionary<string, Var> Vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        public object ScopeIdentity; public long RowCount; public bool InProc;
    }

    sealed class ReturnEx : Exception { public object V; }

    sealed class Db
    {
        public static string Folder;
        static readonly Dictionary<string, Db> all = new Dictionary<string, Db>(StringComparer.OrdinalIgnoreCase);
        public readonly string Name, File;
        public readonly Dictionary<string, ObjInfo> Objs = new Dictionary<string, ObjInfo>(StringComparer.OrdinalIgnoreCase);
        public readonly object Lock = new object();
        public bool Loaded;

        Db(string name)
        {
            Name = name;
            File = Path.Combine(Folder, new string(name.Select(c => char.IsLetterOrDigit(c) || c == '_' || c == '-' ? c : '_').ToArray()) + ".db");
        }

        public static Db Get(string name) { lock (all) { if (!all.TryGetValue(name, out var d)) all[name] = d = new Db(name); return d; } }

        public static void Create(string name)
        {
            var d = Get(name);
            if (System.IO.File.Exists(d.File)) throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
            using (var cn = new SqliteConnection("Data Source=" + d.File + ";Pooling=False")) { cn.Open(); }
        }

        public static void Drop(string name)
        {
            var d = Get(name);
            if (!System.IO.File.Exists(d.File)) throw new SqlError(3701, "Cannot drop the database '" + name + "', because it does not exist or you do not have permission.", 1, 11);
            lock (all) all.Remove(name);
            foreach (var f in new[] { d.File, d.File + "-wal", d.File + "-shm" }) System.IO.File.Delete(f);
        }
    }

    sealed class Session : IDisposable
    {
        public Db Db; public SqliteConnection Cn; public TdsWriter W = new TdsWriter();
        public bool NoCount; public int TranCount; public object Identity; public string DbName;
        [ThreadStatic] public static SqlError FuncError;

        public Session(string db) { Use(db); }
        public void Dispose() { Cn?.Dispose(); }

        void Use(string name)
        {
            Db = Db.Get(name); DbName = name; Cn?.Dispose();
            Cn = new SqliteConnection("Data Source=" + Db.File + ";Pooling=False;Default Timeout=30");
            Cn.Open();
            NonQuery("PRAGMA journal_mode=WAL");
            NonQuery("PRAGMA busy_timeout=30000");
            Functions.Register(Cn, this);
            lock (Db.Lock)
            {
                if (Db.Loaded) return;
                NonQuery("CREATE TABLE IF NOT EXISTS __tsql_objects (name TEXT PRIMARY KEY COLLATE NOCASE, kind TEXT, src TEXT)");
                var objs = new List<(string, string)>();
                using (var c = Cmd("SELECT kind, src FROM __tsql_objects ORDER BY rowid", null))
                using (var r = c.ExecuteReader()) while (r.Read()) objs.Add((r.GetString(0), r.GetString(1)));
                foreach (var (kind, src) in objs)
                {
                    var st = new Parser(src).ParseBatch()[0];
                    if (st is CreateTableS ct) Register(ct.Name, 'U', TableCols(ct), null, null);
                    else if (st is CreateViewS cv) Register(cv.Name, 'V', ViewCols(cv, out _), null, null);
                    else if (st is CreateProcS cp) Register(cp.Name, 'P', null, cp, null);
                }
                Db.Loaded = true;
            }
        }

        public ObjInfo Obj(string name)
        {
            if (name == null) return null;
            lock (Db.Lock) return Db.Objs.TryGetValue(name, out var o) ? o : null;
        }

        void Register(string name, char kind, List<Col> cols, CreateProcS proc, string src)
        {
            lock (Db.Lock) Db.Objs[name] = new ObjInfo { Name = name, Kind = kind, Cols = cols, Proc = proc };
            if (src != null) NonQuery("INSERT OR REPLACE INTO __tsql_objects (name, kind, src) VALUES (@n, @k, @s)", new Dictionary<string, object> { ["@n"] = name, ["@k"] = kind.ToString(), ["@s"] = src });
        }

        void Unregister(string name)
        {
            lock (Db.Lock) Db.Objs.Remove(name);
            NonQuery("DELETE FROM __tsql_objects WHERE name = @n", new Dictionary<string, object> { ["@n"] = name });
        }

        // ---------------- SQLite access ----------------
        public SqliteCommand Cmd(string sql, Dictionary<string, object> binds)
        {
            var c = Cn.CreateCommand(); c.CommandText = sql;
            if (binds != null) foreach (var b in binds) c.Parameters.AddWithValue(b.Key, b.Value ?? DBNull.Value);
            return c;
        }

        public long NonQuery(string sql, Dictionary<string, object> binds = null) { using (var c = Cmd(sql, binds)) return c.ExecuteNonQuery(); }
        public object Scalar(string sql, Dictionary<string, object> binds = null) { using (var c = Cmd(sql, binds)) return N(c.ExecuteScalar()); }
        public static object N(object v) => v is DBNull ? null : v;

        public static SqlError Map(Exception ex)
        {
            if (ex is SqlError se) return se;
            var fe = FuncError; FuncError = null;
            if (fe != null) return fe;
            if (ex is SqliteException sq)
            {
                string m = sq.Message; int k = m.IndexOf("'"); if (k >= 0 && m.StartsWith("SQLite Error")) m = m.Substring(k + 1).TrimEnd('.', '\'');
                string Tail(string p) => m.Substring(m.IndexOf(p) + p.Length).Trim();
                if (m.Contains("no such table: ")) return new SqlError(208, "Invalid object name '" + Tail("no such table: ").Replace("main.", "") + "'.");
                if (m.Contains("no such column: ")) return new SqlError(207, "Invalid column name '" + Tail("no such column: ").Split('.').Last().Trim('[', ']') + "'.");
                if (m.Contains("ambiguous column name: ")) return new SqlError(209, "Ambiguous column name '" + Tail("ambiguous column name: ") + "'.");
                // The 2627 message here names neither the constraint nor the duplicate key value,
                // unlike SQL Server, whose message includes both.
                if (m.Contains("UNIQUE constraint failed: ")) { var tc = Tail("UNIQUE constraint failed: ").Split('.'); return new SqlError(2627, "Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key in object 'dbo." + tc[0] + "'.", 1, 14); }
                if (m.Contains("NOT NULL constraint failed: ")) { var tc = Tail("NOT NULL constraint failed: ").Split('.'); return new SqlError(515, "Cannot insert the value NULL into column '" + tc.Last() + "', table 'dbo." + tc[0] + "'; column does not allow nulls. INSERT fails.", 2); }
                if (m.Contains("syntax error")) return new SqlError(102, "Incorrect syntax: " + m);
                return new SqlError(50000, m);
            }
            return new SqlError(50000, ex.Message);
        }

        // ---------------- entry points ----------------
        public void Batch(string text)
        {
            foreach (var part in Lexer.SplitGo(text))
            {
                var stmts = new Parser(part).ParseBatch();
                foreach (var st in stmts) st.Src = part;
                var fr = new Frame();
                try { foreach (var st in stmts) Exec(st, fr); }
                catch (ReturnEx) { }
            }
        }

        public void ExecuteSql(string sql, List<ProcParam> decls, List<Arg> args)
        {
            var fr = new Frame { InProc = true };
            foreach (var d in decls)
            {
                var a = args.FirstOrDefault(x => string.Equals(x.Name, d.Name, StringComparison.OrdinalIgnoreCase) && !x.IsDefault);
                object v;
                if (a != null) v = TType.Conv(a.V, d.T, a.T);
                else if (d.Default != null) v = Eval(d.Default, fr).V;
                else throw new SqlError(8178, "The parameterized query expects the parameter '" + d.Name + "', which was not supplied.");
                fr.Vars[d.Name] = new Var { T = d.T, V = v };
            }
            var stmts = new Parser(sql).ParseBatch();
            try { foreach (var st in stmts) Exec(st, fr); }
            catch (ReturnEx) { }
            foreach (var a in args.Where(x => x.Out && fr.Vars.ContainsKey(x.Name ?? ""))) { var v = fr.Vars[a.Name]; a.V = TType.Conv(v.V, a.T, v.T); }
        }

        public long CallProc(string name, List<Arg> args)
        {
            var o = Obj(name);
            if (o == null || o.Kind != 'P') throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            var p = o.Proc; var pf = new Frame { InProc = true };
            var bound = new Dictionary<string, Arg>(StringComparer.OrdinalIgnoreCase); int pos = 0;
            foreach (var a in args)
            {
                if (string.IsNullOrEmpty(a.Name))
                {
                    // A positional argument is accepted even after a named one here, whereas SQL
                    // Server rejects that with error 119. A parameter given twice silently keeps
                    // the later argument instead of raising an error.
                    if (pos >= p.Params.Count) throw new SqlError(8144, "Procedure or function " + o.Name + " has too many arguments specified.");
                    bound[p.Params[pos++].Name] = a;
                }
                else
                {
                    string n = a.Name.StartsWith("@") ? a.Name : "@" + a.Name;
                    if (!p.Params.Any(x => string.Equals(x.Name, n, StringComparison.OrdinalIgnoreCase))) throw new SqlError(8145, n + " is not a parameter for procedure " + o.Name + ".");
                    bound[n] = a;
                }
            }
            foreach (var pp in p.Params)
            {
                var v = new Var { T = pp.T };
                if (bound.TryGetValue(pp.Name, out var a) && !a.IsDefault) v.V = TType.Conv(a.V, pp.T, a.T);
                else if (pp.Default != null) { var d = Eval(pp.Default, pf); v.V = TType.Conv(d.V, pp.T, d.T); }
                else throw new SqlError(201, "Procedure or function '" + o.Name + "' expects parameter '" + pp.Name + "', which was not supplied.", 4);
                pf.Vars[pp.Name] = v;
            }
            long ret = 0; bool noCount = NoCount;
            try { foreach (var st in p.Body.Body) Exec(st, pf); }
            catch (ReturnEx r) { ret = r.V == null ? 0 : (long)r.V; }
            catch (SqlError e) { if (e.Proc == "") e.Proc = o.Name; throw; }
            finally { NoCount = noCount; }
            foreach (var pp in p.Params)
                if (bound.TryGetValue(pp.Name, out var a) && a.Out) { var v = pf.Vars[pp.Name]; a.V = TType.Conv(v.V, a.T, v.T); }
            return ret;
        }

        public void Reset(bool keepTran)
        {
            if (!keepTran) Rollback();
            NoCount = false;
        }

        public void Rollback()
        {
            if (TranCount > 0) { try { NonQuery("ROLLBACK"); } catch (SqliteException) { } }
            TranCount = 0;
        }

        public void AfterError(int startTran)
        {
            if (TranCount > startTran) { if (startTran == 0) Rollback(); else TranCount = startTran; }
        }

        public void Tran(string kind)
        {
            switch (kind)
            {
                // BEGIN IMMEDIATE takes SQLite's database-wide write lock when the outermost
                // transaction starts, unlike SQL Server, which takes row or page locks only as
                // data is touched.
                case "BEGIN": if (TranCount == 0) NonQuery("BEGIN IMMEDIATE"); TranCount++; break;
                case "COMMIT":
                    if (TranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                    if (--TranCount == 0) NonQuery("COMMIT");
                    break;
                default:
                    if (TranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                    Rollback(); break;
            }
        }

        // ---------------- statements ----------------
        void Exec(Stmt st, Frame fr)
        {
            try { Exec0(st, fr); }
            catch (ReturnEx) { throw; }
            catch (Exception ex)
            {
                var e = Map(ex);
                if (e.Line == 0) e.Line = st.Line;
                if (e == ex) throw;
                throw e;
            }
        }

        void Done(Frame fr, int curCmd, long count) => W.Done(fr.InProc ? TdsWriter.DONEINPROC : TdsWriter.DONE, TdsWriter.MORE | (NoCount ? 0 : TdsWriter.COUNT), curCmd, count);

        Var GetVar(Frame fr, string name)
        {
            if (!fr.Vars.TryGetValue(name, out var v)) throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
            return v;
        }

        public (object V, TType T) Eval(Expr e, Frame fr)
        {
            if (e is VarRef vr && fr.Vars.TryGetValue(vr.Name, out var v)) return (v.V, v.T);
            var em = new Emitter(this, fr); var (s, t) = em.E(e, new Scope());
            if (t.K == K.Bool) s = "CASE WHEN " + s + " THEN 1 ELSE 0 END";
            return (Scalar("SELECT " + s, em.Binds), t);
        }

        bool Cond(Expr e, Frame fr) => Eval(e, fr).V is long l && l != 0;

        void Exec0(Stmt st, Frame fr)
        {
            switch (st)
            {
                case SelectS s: Select(s.Q, fr); break;
                case InsertS s:
                    {
                        var o = Obj(s.Table); var em = new Emitter(this, fr);
                        long n = NonQuery(em.Insert(s, o), em.Binds); fr.RowCount = n;
                        if (n > 0 && o?.Cols != null && o.Cols.Any(c => c.Identity)) fr.ScopeIdentity = Identity = Scalar("SELECT last_insert_rowid()");
                        Done(fr, 0xC3, n); break;
                    }
                case UpdateS s: { var em = new Emitter(this, fr); long n = NonQuery(em.Update(s, this), em.Binds); fr.RowCount = n; Done(fr, 0xC5, n); break; }
                case DeleteS s: { var em = new Emitter(this, fr); long n = NonQuery(em.Delete(s, this), em.Binds); fr.RowCount = n; Done(fr, 0xC4, n); break; }
                case DeclareS d:
                    foreach (var (name, t, init) in d.Vars)
                    {
                        var v = new Var { T = t }; fr.Vars[name] = v;
                        if (init != null) { var x = Eval(init, fr); v.V = TType.Conv(x.V, t, x.T); }
                    }
                    break;
                case SetVarS s:
                    {
                        var v = GetVar(fr, s.Name);
                        var x = Eval(s.Op == "=" ? s.E : new Bin { Op = s.Op.Substring(0, 1), L = new VarRef { Name = s.Name }, R = s.E }, fr);
                        v.V = TType.Conv(x.V, v.T, x.T); fr.RowCount = 1; break;
                    }
                case SetOptS o: if (o.Option == "NOCOUNT") NoCount = o.On; break;
                case IfS s: if (Cond(s.Cond, fr)) Exec(s.Then, fr); else if (s.Else != null) Exec(s.Else, fr); break;
                case BlockS b: foreach (var x in b.Body) Exec(x, fr); break;
                case ReturnS r:
                    {
                        object v = null;
                        if (r.E != null) { var x = Eval(r.E, fr); v = TType.Conv(x.V, TType.Int, x.T); }
                        throw new ReturnEx { V = v };
                    }
                case ThrowS t:
                    {
                        long num = (long)TType.Conv(Eval(t.Num, fr).V, TType.Int);
                        if (num < 50000) throw new SqlError(35100, "Error number " + num + " in the THROW statement is outside the valid range. Specify an error number in the valid range of 50000 to 2147483647.");
                        var msg = Eval(t.Msg, fr); var state = Eval(t.State, fr);
                        throw new SqlError((int)num, (string)TType.Conv(msg.V, TType.NVarMax, msg.T) ?? "", (int)(long)TType.Conv(state.V, TType.Int));
                    }
                case TranS t: Tran(t.Kind); break;
                case ExecS x: ExecStmt(x, fr); break;
                case CreateTableS c: CreateTable(c); break;
                case CreateViewS v:
                    {
                        // An existing view of the same name is silently dropped and recreated
                        // here, whereas SQL Server's CREATE VIEW raises error 2714 for a name
                        // already in use.
                        if (Obj(v.Name) != null) { NonQuery("DROP VIEW IF EXISTS " + Emitter.Q(v.Name)); }
                        var cols = ViewCols(v, out string sql);
                        NonQuery("CREATE VIEW " + Emitter.Q(v.Name) + (v.ColNames != null ? " (" + string.Join(", ", v.ColNames.Select(Emitter.Q)) + ")" : "") + " AS " + sql);
                        Register(v.Name, 'V', cols, null, v.Src); break;
                    }
                // An existing procedure of the same name is overwritten without error, unlike SQL
                // Server's CREATE PROCEDURE, which raises error 2714.
                case CreateProcS p: Register(p.Name, 'P', null, p, p.Src); break;
                case CreateDbS cd: Db.Create(cd.Name); break;
                case DropS d:
                    foreach (var n in d.Names)
                    {
                        if (d.Kind == "DATABASE") { if (!d.IfExists || System.IO.File.Exists(Db.Get(n).File)) Db.Drop(n); continue; }
                        var o = Obj(n);
                        if (o == null || (d.Kind == "TABLE" ? 'U' : d.Kind == "VIEW" ? 'V' : 'P') != o.Kind)
                        {
                            if (d.IfExists) continue;
                            throw new SqlError(3701, "Cannot drop the " + d.Kind.ToLowerInvariant() + " '" + n + "', because it does not exist or you do not have permission.", 5, 11);
                        }
                        if (o.Kind != 'P') NonQuery("DROP " + d.Kind + " " + Emitter.Q(o.Name));
                        Unregister(o.Name);
                    }
                    break;
                // Any statement kind outside this switch is rejected, although SQL Server accepts
                // many more.
                default: throw new SqlError(40000, "Statement not supported by this stand-in.");
            }
        }

        void ExecStmt(ExecS x, Frame fr)
        {
            var args = x.Args.Select(a =>
            {
                var v = Eval(a.E, fr);
                return new Arg { Name = a.Name, V = v.V, T = v.T, Out = a.Out && a.E is VarRef };
            }).ToList();
            long ret = CallProc(x.Proc, args);
            if (x.RetVar != null) GetVar(fr, x.RetVar).V = ret;
            for (int k = 0; k < args.Count; k++)
                if (args[k].Out) { var v = GetVar(fr, ((VarRef)x.Args[k].E).Name); v.V = TType.Conv(args[k].V, v.T, args[k].T); }
        }

        void Select(Query q, Frame fr)
        {
            var em = new Emitter(this, fr); var core = q.Cores[0];
            if (core.Items.Any(i => i.Var != null))
            {
                if (q.Cores.Count > 1 || core.Items.Any(i => i.Var == null))
                    throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
                string sql = em.Query(q, null, out var cols);
                long n = 0;
                using (var c = Cmd(sql, em.Binds))
                using (var r = c.ExecuteReader())
                    while (r.Read())
                    {
                        n++;
                        for (int k = 0; k < core.Items.Count; k++) { var v = GetVar(fr, core.Items[k].Var); v.V = TType.Conv(N(r.GetValue(k)), v.T, cols?[k].T); }
                    }
                fr.RowCount = n; return;
            }
            string s = em.Query(q, null, out var plan);
            var rows = new List<object[]>(); Col[] outCols;
            using (var c = Cmd(s, em.Binds))
            using (var r = c.ExecuteReader())
            {
                int n = r.FieldCount; outCols = new Col[n];
                for (int k = 0; k < n; k++)
                    outCols[k] = plan != null && plan.Count == n ? new Col(plan[k].Name, plan[k].T) : new Col(r.GetName(k), TType.Unknown);
                while (r.Read()) { var row = new object[n]; for (int k = 0; k < n; k++) row[k] = N(r.GetValue(k)); rows.Add(row); }
            }
            W.Result(outCols, rows);
            fr.RowCount = rows.Count;
            Done(fr, 0xC1, rows.Count);
        }

        // ---------------- definitions ----------------
        static List<Col> TableCols(CreateTableS c) =>
            c.Cols.Select(d => new Col(d.Name, d.T) { Identity = d.Identity, NotNull = d.NotNull, Default = d.Default, DefaultText = d.DefaultText }).ToList();

        static string TableSrc(string name, List<Col> cols) =>
            "CREATE TABLE " + Emitter.Q(name) + " (" + string.Join(", ", cols.Select(c => Emitter.Q(c.Name) + " " + c.T + (c.Identity ? " IDENTITY" : "")
                + (c.NotNull ? " NOT NULL" : "") + (c.DefaultText != null ? " DEFAULT " + c.DefaultText : ""))) + ")";

        List<Col> ViewCols(CreateViewS v, out string sql)
        {
            sql = new Emitter(this, new Frame()).Query(v.Q, null, out var cols);
            if (cols != null && v.ColNames != null) cols = cols.Select((c, k) => new Col(k < v.ColNames.Count ? v.ColNames[k] : c.Name, c.T)).ToList();
            return cols ?? new List<Col>();
        }

        void CreateTable(CreateTableS c)
        {
            if (Obj(c.Name) != null) throw new SqlError(2714, "There is already an object named '" + c.Name + "' in the database.");
            var cols = TableCols(c);
            var pk = c.Pk.Concat(c.Cols.Where(d => d.Pk).Select(d => d.Name)).ToList();
            var ident = c.Cols.FirstOrDefault(d => d.Identity);
            // An IDENTITY column becomes SQLite's INTEGER PRIMARY KEY, so it is always the rowid
            // key. A separately declared primary key is then kept only as a UNIQUE constraint,
            // while SQL Server would keep it as the primary key.
            var defs = c.Cols.Select(d => Emitter.Q(d.Name) + " " + (d.Identity ? "INTEGER PRIMARY KEY AUTOINCREMENT" : d.T.Affinity + (d.NotNull ? " NOT NULL" : "") + (d.Unique ? " UNIQUE" : ""))).ToList();
            if (pk.Count > 0 && !(ident != null && pk.Count == 1 && string.Equals(pk[0], ident.Name, StringComparison.OrdinalIgnoreCase)))
                defs.Add((ident != null ? "UNIQUE (" : "PRIMARY KEY (") + string.Join(", ", pk.Select(Emitter.Q)) + ")");
            foreach (var u in c.Uniques) defs.Add("UNIQUE (" + string.Join(", ", u.Select(Emitter.Q)) + ")");
            NonQuery("CREATE TABLE " + Emitter.Q(c.Name) + " (" + string.Join(", ", defs) + ")");
            Register(c.Name, 'U', cols, null, TableSrc(c.Name, cols));
        }
    }
}
