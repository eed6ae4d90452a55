// Stand-in for SQL Server: reads the T-SQL the project uses into statements and expressions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    enum T { Id, QId, Var, Num, Str, Op, End }

    sealed class Tok
    {
        public T T; public string V; public bool N; public int Line, Pos;
        public bool Is(string kw) => T == T.Id && string.Equals(V, kw, StringComparison.OrdinalIgnoreCase);
        public bool IsOp(string op) => T == T.Op && V == op;
        public override string ToString() => T == T.Str ? "'" + V + "'" : T == T.End ? "end of batch" : V;
    }

    static class Lexer
    {
        public static List<Tok> Lex(string s)
        {
            var r = new List<Tok>(); int i = 0, line = 1, n = s.Length;
            while (true)
            {
                while (i < n)
                {
                    char c = s[i];
                    if (c == '\n') { line++; i++; }
                    else if (char.IsWhiteSpace(c)) i++;
                    else if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; }
                    else if (c == '/' && i + 1 < n && s[i + 1] == '*')
                    {
                        int depth = 0;
                        do
                        {
                            if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
                            else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { depth--; i += 2; }
                            else { if (s[i] == '\n') line++; i++; }
                        } while (i < n && depth > 0);
                    }
                    else break;
                }
                var t = new Tok { Line = line, Pos = i };
                if (i >= n) { t.T = T.End; t.V = ""; r.Add(t); return r; }
                char ch = s[i];
                if ((ch == 'N' || ch == 'n') && i + 1 < n && s[i + 1] == '\'') { t.N = true; i++; ch = '\''; }
                if (ch == '\'' || ch == '[' || ch == '"')
                {
                    char close = ch == '[' ? ']' : ch; var sb = new StringBuilder(); i++;
                    while (true)
                    {
                        if (i >= n) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.") { Line = line };
                        if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                        if (s[i] == '\n') line++;
                        sb.Append(s[i++]);
                    }
                    t.T = ch == '\'' ? T.Str : T.QId; t.V = sb.ToString();
                }
                else if (char.IsDigit(ch) || (ch == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int st = i;
                    while (i < n && char.IsDigit(s[i])) i++;
                    if (i < n && s[i] == '.') { i++; while (i < n && char.IsDigit(s[i])) i++; }
                    if (i + 1 < n && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '-' || s[i + 1] == '+') && i + 2 < n && char.IsDigit(s[i + 2]))))
                    { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                    t.T = T.Num; t.V = s.Substring(st, i - st);
                }
                else if (char.IsLetter(ch) || ch == '_' || ch == '@' || ch == '#')
                {
                    int st = i; i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    t.V = s.Substring(st, i - st); t.T = ch == '@' ? T.Var : T.Id;
                }
                else
                {
                    string two = i + 1 < n ? s.Substring(i, 2) : "";
                    if (two == "<>" || two == "!=" || two == "<=" || two == ">=" || two == "!<" || two == "!>" || two == "+=" || two == "-=" || two == "*=" || two == "/=") { t.V = two; i += 2; }
                    else { t.V = ch.ToString(); i++; }
                    t.T = T.Op;
                }
                r.Add(t);
            }
        }

        // GO on a line of its own ends a batch, as the client tools do.
        public static List<string> SplitGo(string text)
        {
            var res = new List<string>(); var cur = new StringBuilder();
            foreach (var line in text.Replace("\r\n", "\n").Split('\n'))
            {
                var tr = line.Trim();
                // GO followed by a repeat count, as in GO 5, is not taken as a separator here,
                // whereas the client tools end the batch and run it that many times.
                if (tr.Equals("GO", StringComparison.OrdinalIgnoreCase) || tr.StartsWith("GO ", StringComparison.OrdinalIgnoreCase) && tr.Substring(3).TrimStart().StartsWith("--"))
                { res.Add(cur.ToString()); cur.Clear(); }
                else cur.Append(line).Append('\n');
            }
            res.Add(cur.ToString());
            return res.Where(b => b.Trim().Length > 0).ToList();
        }
    }

    // ---------------- expressions ----------------
    abstract class Expr { }
    sealed class Lit : Expr { public object V; public string Text; public bool N; }
    sealed class VarRef : Expr { public string Name; }
    sealed class ColRef : Expr { public string[] Parts; }
    sealed class Star : Expr { public string Qual; }
    sealed class Func : Expr { public string Name; public List<Expr> Args = new List<Expr>(); public bool Distinct, StarArg; }
    sealed class Bin : Expr { public string Op; public Expr L, R; }
    sealed class Un : Expr { public string Op; public Expr E; }
    sealed class IsNullE : Expr { public Expr E; public bool Not; }
    sealed class InE : Expr { public Expr E; public List<Expr> Items; public Query Sub; public bool Not; }
    sealed class Between : Expr { public Expr E, Lo, Hi; public bool Not; }
    sealed class Like : Expr { public Expr E, P, Esc; public bool Not; }
    sealed class Exists : Expr { public Query Sub; }
    sealed class SubQ : Expr { public Query Sub; }
    sealed class Case : Expr { public Expr Operand, Else; public List<(Expr W, Expr T)> Whens = new List<(Expr, Expr)>(); }
    sealed class Cast : Expr { public Expr E; public TType To; public bool Try; }

    // ---------------- queries ----------------
    sealed class SelItem { public Expr E; public string Alias, Var; }
    sealed class Source { public string Table, Alias, Join; public Query Sub; public Expr On; }
    sealed class Core
    {
        public bool Distinct; public Expr Top; public List<SelItem> Items = new List<SelItem>(); public string Into;
        public List<Source> From = new List<Source>(); public Expr Where, Having; public List<Expr> GroupBy = new List<Expr>();
    }
    sealed class Query { public List<Core> Cores = new List<Core>(); public List<string> Ops = new List<string>(); public List<(Expr E, bool Desc)> OrderBy = new List<(Expr, bool)>(); }

    // ---------------- statements ----------------
    abstract class Stmt { public int Line; public string Src; }
    sealed class SelectS : Stmt { public Query Q; }
    sealed class InsertS : Stmt { public string Table; public List<string> Cols; public List<List<Expr>> Rows; public Query Q; }
    sealed class UpdateS : Stmt { public string Table; public List<(string Col, Expr E)> Sets = new List<(string, Expr)>(); public Expr Where; }
    sealed class DeleteS : Stmt { public string Table; public Expr Where; }
    sealed class DeclareS : Stmt { public List<(string Name, TType T, Expr Init)> Vars = new List<(string, TType, Expr)>(); }
    sealed class SetVarS : Stmt { public string Name, Op; public Expr E; }
    sealed class SetOptS : Stmt { public string Option; public bool On; }
    sealed class IfS : Stmt { public Expr Cond; public Stmt Then, Else; }
    sealed class BlockS : Stmt { public List<Stmt> Body = new List<Stmt>(); }
    sealed class ReturnS : Stmt { public Expr E; }
    sealed class ThrowS : Stmt { public Expr Num, Msg, State; }
    sealed class TranS : Stmt { public string Kind; }
    sealed class ExecS : Stmt { public string Proc, RetVar; public List<(string Name, Expr E, bool Out)> Args = new List<(string, Expr, bool)>(); }
    sealed class ColDef { public string Name; public TType T; public bool Identity, NotNull, Pk, Unique; public Expr Default; public string DefaultText; }
    sealed class CreateTableS : Stmt { public string Name; public List<ColDef> Cols = new List<ColDef>(); public List<string> Pk = new List<string>(); public List<List<string>> Uniques = new List<List<string>>(); }
    sealed class CreateViewS : Stmt { public string Name; public Query Q; public List<string> ColNames; }
    sealed class ProcParam { public string Name; public TType T; public Expr Default; public bool Out; }
    sealed class CreateProcS : Stmt { public string Name; public List<ProcParam> Params = new List<ProcParam>(); public BlockS Body; }
    sealed class CreateDbS : Stmt { public string Name; }
    sealed class DropS : Stmt { public string Kind; public List<string> Names = new List<string>(); public bool IfExists; }

    sealed class Parser
    {
        readonly List<Tok> t; readonly string src; int i;
        public Parser(string text) { src = text; t = Lexer.Lex(text); }
        string Span(int from) => src.Substring(t[from].Pos, t[i].Pos - t[from].Pos).Trim();

        static readonly HashSet<string> StmtKw = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "SELECT","INSERT","UPDATE","DELETE","DECLARE","SET","IF","ELSE","WHILE","BEGIN","END","RETURN","THROW","RAISERROR","PRINT",
            "EXEC","EXECUTE","COMMIT","ROLLBACK","CREATE","ALTER","DROP","TRUNCATE","USE","WITH","MERGE","GO" };
        static readonly HashSet<string> Reserved = new HashSet<string>(StmtKw, StringComparer.OrdinalIgnoreCase) {
            "FROM","WHERE","GROUP","ORDER","HAVING","UNION","EXCEPT","INTERSECT","INTO","ON","JOIN","INNER","LEFT","RIGHT","FULL","CROSS",
            "OUTER","AS","AND","OR","NOT","WHEN","THEN","CASE","OPTION","VALUES","OUTPUT","FOR","BY","IS","IN","LIKE","BETWEEN","NULL","APPLY" };

        Tok Cur => t[i];
        Tok Peek(int k = 1) => t[Math.Min(i + k, t.Count - 1)];
        bool Kw(string k) => Cur.Is(k);
        bool Op(string o) => Cur.IsOp(o);
        bool AcceptKw(string k) { if (Kw(k)) { i++; return true; } return false; }
        bool AcceptOp(string o) { if (Op(o)) { i++; return true; } return false; }
        Exception Err() => new SqlError(102, "Incorrect syntax near '" + Cur + "'.") { Line = Cur.Line };
        void ExpectKw(string k) { if (!AcceptKw(k)) throw Err(); }
        void ExpectOp(string o) { if (!AcceptOp(o)) throw Err(); }
        string Ident() { if (Cur.T == T.Id || Cur.T == T.QId) return t[i++].V; throw Err(); }

        // dbo.Name, [dbo].[Name], db.dbo.Name -> Name
        string ObjName()
        {
            string n = Ident();
            // Schema and database prefixes are dropped, so objects of one name in different
            // schemas get the same name here, unlike SQL Server.
            while (Op(".") && (Peek().T == T.Id || Peek().T == T.QId || Peek().IsOp("."))) { i++; if (Op(".")) continue; n = Ident(); }
            return n;
        }

        public List<Stmt> ParseBatch()
        {
            var r = new List<Stmt>();
            while (true)
            {
                while (AcceptOp(";")) { }
                if (Cur.T == T.End) return r;
                if (r.Count == 0 && i == 0 && (Cur.T == T.Id && !StmtKw.Contains(Cur.V) || Cur.T == T.QId)) { var x = Exec(false); x.Line = Cur.Line; r.Add(x); continue; }
                r.Add(Statement());
            }
        }

        Stmt Statement()
        {
            while (AcceptOp(";")) { }
            int line = Cur.Line; var s = Statement0(); s.Line = line;
            return s;
        }

        Stmt Statement0()
        {
            if (Cur.T != T.Id) { if (Op("(")) return new SelectS { Q = QueryExpr() }; throw Err(); }
            string k = Cur.V.ToUpperInvariant();
            switch (k)
            {
                case "SELECT": return new SelectS { Q = QueryExpr() };
                case "INSERT": return Insert();
                case "UPDATE": return Update();
                case "DELETE": return Delete();
                case "DECLARE":
                    {
                        i++; var d = new DeclareS();
                        do
                        {
                            if (Cur.T != T.Var) throw Err();
                            string n = t[i++].V; AcceptKw("AS");
                            var ty = TypeName(); Expr init = AcceptOp("=") ? Expr() : null;
                            d.Vars.Add((n, ty, init));
                        } while (AcceptOp(","));
                        return d;
                    }
                case "SET":
                    {
                        i++;
                        if (Cur.T == T.Var)
                        {
                            string n = t[i++].V; string op = Cur.V;
                            // Only =, +=, -=, *= and /= are accepted. T-SQL also has %=, &=, |=
                            // and ^=, which the lexer splits into two tokens, so they fail here
                            // with a syntax error.
                            if (!(op == "=" || op == "+=" || op == "-=" || op == "*=" || op == "/=") || Cur.T != T.Op) throw Err();
                            i++; return new SetVarS { Name = n, Op = op, E = Expr() };
                        }
                        var opt = new StringBuilder(); bool on = false;
                        while (Cur.T != T.End && !Op(";") && !(opt.Length > 0 && Cur.T == T.Id && StmtKw.Contains(Cur.V)))
                        {
                            if (Kw("ON") || Kw("OFF")) { on = Kw("ON"); i++; break; }
                            opt.Append(t[i++].V).Append(' ');
                        }
                        return new SetOptS { Option = opt.ToString().Trim().ToUpperInvariant(), On = on };
                    }
                case "IF":
                    {
                        i++; var s = new IfS { Cond = Expr() }; s.Then = Statement();
                        int save = i; while (AcceptOp(";")) { }
                        if (AcceptKw("ELSE")) s.Else = Statement(); else i = save;
                        return s;
                    }
                case "BEGIN":
                    {
                        i++;
                        if (AcceptKw("TRAN") || AcceptKw("TRANSACTION")) { if (Cur.T == T.Id && !StmtKw.Contains(Cur.V) || Cur.T == T.Var) i++; return new TranS { Kind = "BEGIN" }; }
                        // BEGIN TRY and BEGIN CATCH reach Block, where TRY is no statement, so
                        // they give a syntax error instead of being handled.
                        return Block();
                    }
                case "COMMIT": case "ROLLBACK":
                    {
                        i++;
                        if (AcceptKw("TRAN") || AcceptKw("TRANSACTION") || AcceptKw("WORK")) { if (Cur.T == T.Id && !StmtKw.Contains(Cur.V) || Cur.T == T.Var) i++; }
                        return new TranS { Kind = k };
                    }
                case "RETURN":
                    {
                        i++;
                        if (Cur.T == T.End || Op(";") || Cur.T == T.Id && StmtKw.Contains(Cur.V)) return new ReturnS();
                        return new ReturnS { E = Expr() };
                    }
                case "THROW":
                    {
                        i++; var th = new ThrowS();
                        // THROW always needs its three arguments here; the bare THROW that SQL
                        // Server allows inside a CATCH block is a syntax error.
                        th.Num = Expr(); ExpectOp(","); th.Msg = Expr(); ExpectOp(","); th.State = Expr();
                        return th;
                    }
                case "EXEC": case "EXECUTE": return Exec();
                case "CREATE": case "ALTER": return Create();
                case "DROP":
                    {
                        i++; var d = new DropS { Kind = Ident().ToUpperInvariant() };
                        if (d.Kind == "PROC") d.Kind = "PROCEDURE";
                        if (AcceptKw("IF")) { ExpectKw("EXISTS"); d.IfExists = true; }
                        do d.Names.Add(ObjName()); while (AcceptOp(","));
                        if (d.Kind == "INDEX" && AcceptKw("ON")) ObjName();
                        return d;
                    }
            }
            // WHILE, PRINT, RAISERROR, TRUNCATE, USE, WITH and MERGE are in StmtKw but have no
            // case above, so each of them ends here with a syntax error.
            throw Err();
        }

        BlockS Block()
        {
            var b = new BlockS();
            while (true)
            {
                while (AcceptOp(";")) { }
                if (AcceptKw("END")) return b;
                if (Cur.T == T.End) throw Err();
                b.Body.Add(Statement());
            }
        }

        // "@a int, @b nvarchar(10) OUTPUT" as sp_executesql receives it
        public List<ProcParam> ParamDecls()
        {
            var l = new List<ProcParam>();
            while (Cur.T == T.Var)
            {
                var pp = new ProcParam { Name = t[i++].V }; AcceptKw("AS"); pp.T = TypeName();
                if (AcceptOp("=")) pp.Default = Expr();
                pp.Out = AcceptKw("OUTPUT") || AcceptKw("OUT");
                AcceptKw("READONLY");
                l.Add(pp);
                if (!AcceptOp(",")) break;
            }
            return l;
        }

        public TType TypeName()
        {
            string n = Ident(); var sb = new StringBuilder(n);
            if (n.Equals("double", StringComparison.OrdinalIgnoreCase) && AcceptKw("precision")) sb = new StringBuilder("float");
            if (AcceptOp("("))
            {
                sb.Append('(');
                while (!Op(")")) { if (Cur.T == T.End) throw Err(); sb.Append(t[i++].V); }
                i++; sb.Append(')');
            }
            return TType.Parse(sb.ToString());
        }

        Stmt Insert()
        {
            i++; AcceptKw("INTO");
            var s = new InsertS { Table = ObjName() };
            if (Op("(") && !(Peek().Is("SELECT")))
            {
                i++; s.Cols = new List<string>();
                do s.Cols.Add(Ident()); while (AcceptOp(","));
                ExpectOp(")");
            }
            if (AcceptKw("VALUES"))
            {
                s.Rows = new List<List<Expr>>();
                do
                {
                    ExpectOp("("); var row = new List<Expr>();
                    do row.Add(Expr()); while (AcceptOp(","));
                    ExpectOp(")"); s.Rows.Add(row);
                } while (AcceptOp(","));
                return s;
            }
            s.Q = QueryExpr();
            return s;
        }


        Stmt Update()
        {
            i++; var s = new UpdateS { Table = ObjName() };
            ExpectKw("SET");
            do
            {
                string c = Cur.T == T.Var ? t[i++].V : Ident();
                while (AcceptOp(".")) c = Ident();
                string op = Cur.V;
                // UPDATE here takes no FROM, TOP or OUTPUT clause and only =, += and -=. A
                // compound assignment becomes column op value, so SET n += 1 is stored as n + 1.
                if (Cur.T != T.Op || !(op == "=" || op == "+=" || op == "-=")) throw Err();
                i++;
                Expr e = Expr();
                if (op != "=") e = new Bin { Op = op.Substring(0, 1), L = new ColRef { Parts = new[] { c } }, R = e };
                s.Sets.Add((c, e));
            } while (AcceptOp(","));
            if (AcceptKw("WHERE")) s.Where = Expr();
            return s;
        }

        Stmt Delete()
        {
            i++; AcceptKw("FROM");
            // DELETE here takes one table and an optional WHERE; the second FROM with joins, TOP
            // and OUTPUT that SQL Server accepts are not parsed.
            var s = new DeleteS { Table = ObjName() };
            if (AcceptKw("WHERE")) s.Where = Expr();
            return s;
        }

        Stmt Exec(bool kw = true)
        {
            if (kw) i++;
            var s = new ExecS();
            if (Cur.T == T.Var && Peek().IsOp("=")) { s.RetVar = Cur.V; i += 2; }
            // EXEC of a string, as in EXEC('...') or EXEC(@sql), fails here because a procedure
            // name is required.
            s.Proc = ObjName();
            if (Cur.T == T.End || Op(";") || Cur.T == T.Id && StmtKw.Contains(Cur.V)) return s;
            do
            {
                string name = null;
                if (Cur.T == T.Var && Peek().IsOp("=")) { name = Cur.V; i += 2; }
                Expr e = Expr();
                bool o = AcceptKw("OUTPUT") || AcceptKw("OUT");
                s.Args.Add((name, e, o));
            } while (AcceptOp(","));
            return s;
        }

        Stmt Create()
        {
            bool alter = Kw("ALTER"); i++;
            if (AcceptKw("OR")) ExpectKw("ALTER");
            if (!alter && AcceptKw("TABLE"))
            {
                var s = new CreateTableS { Name = ObjName() }; ExpectOp("(");
                do
                {
                    if (Kw("CONSTRAINT") || Kw("PRIMARY") || Kw("UNIQUE")) TableConstraint(s.Pk, s.Uniques);
                    else s.Cols.Add(Column());
                } while (AcceptOp(","));
                ExpectOp(")");
                return s;
            }
            if (AcceptKw("VIEW"))
            {
                var v = new CreateViewS { Name = ObjName() };
                if (AcceptOp("(")) { v.ColNames = new List<string>(); do v.ColNames.Add(Ident()); while (AcceptOp(",")); ExpectOp(")"); }
                ExpectKw("AS"); v.Q = QueryExpr();
                return v;
            }
            if (AcceptKw("PROC") || AcceptKw("PROCEDURE"))
            {
                var p = new CreateProcS { Name = ObjName() };
                bool paren = AcceptOp("(");
                p.Params = ParamDecls();
                if (paren) ExpectOp(")");
                ExpectKw("AS");
                p.Body = new BlockS { Body = ParseBatch() };
                return p;
            }
            if (!alter && AcceptKw("DATABASE")) return new CreateDbS { Name = Ident() };
            // ALTER TABLE, CREATE INDEX, functions, triggers and any other object kind not matched
            // above give a syntax error here.
            throw Err();
        }

        List<string> NameList()
        {
            var l = new List<string>(); ExpectOp("(");
            do { l.Add(Ident()); if (!AcceptKw("ASC")) AcceptKw("DESC"); } while (AcceptOp(","));
            ExpectOp(")"); return l;
        }

        void TableConstraint(List<string> pk, List<List<string>> uniques)
        {
            if (AcceptKw("CONSTRAINT")) Ident();
            if (AcceptKw("PRIMARY")) { ExpectKw("KEY"); AcceptKw("CLUSTERED"); AcceptKw("NONCLUSTERED"); pk.AddRange(NameList()); }
            else if (AcceptKw("UNIQUE")) { AcceptKw("CLUSTERED"); AcceptKw("NONCLUSTERED"); uniques.Add(NameList()); }
            else throw Err();
        }

        void Skip() { ExpectOp("("); int d = 1; while (d > 0) { if (Cur.T == T.End) throw Err(); if (Op("(")) d++; if (Op(")")) d--; i++; } }

        ColDef Column()
        {
            var c = new ColDef { Name = Ident(), T = TypeName() };
            // Column options not listed, such as CHECK, REFERENCES or COLLATE, end the column, and
            // the caller's expected comma or closing parenthesis then fails.
            while (true)
            {
                if (AcceptKw("IDENTITY")) { c.Identity = c.NotNull = true; if (Op("(")) Skip(); }
                else if (AcceptKw("NOT")) { ExpectKw("NULL"); c.NotNull = true; }
                else if (AcceptKw("NULL")) { }
                else if (AcceptKw("CONSTRAINT")) Ident();
                else if (AcceptKw("PRIMARY")) { ExpectKw("KEY"); AcceptKw("CLUSTERED"); AcceptKw("NONCLUSTERED"); c.Pk = c.NotNull = true; }
                else if (AcceptKw("UNIQUE")) c.Unique = true;
                else if (AcceptKw("DEFAULT")) { int st = i; c.Default = Expr(); c.DefaultText = Span(st); }
                else return c;
            }
        }

        // ---------------- queries ----------------
        public Query QueryExpr()
        {
            var q = new Query();
            q.Cores.Add(CoreOrParen());
            while (true)
            {
                if (AcceptKw("UNION")) q.Ops.Add(AcceptKw("ALL") ? "UNION ALL" : "UNION");
                else if (AcceptKw("EXCEPT")) q.Ops.Add("EXCEPT");
                else if (AcceptKw("INTERSECT")) q.Ops.Add("INTERSECT");
                else break;
                q.Cores.Add(CoreOrParen());
            }
            if (AcceptKw("ORDER"))
            {
                ExpectKw("BY");
                do { var e = Expr(); bool desc = AcceptKw("DESC"); if (!desc) AcceptKw("ASC"); q.OrderBy.Add((e, desc)); } while (AcceptOp(","));
            }
            return q;
        }

        Core CoreOrParen()
        {
            // A parenthesized query may hold only one SELECT with no ORDER BY; SQL Server also
            // allows set operators inside the parentheses.
            if (Op("(")) { i++; var inner = QueryExpr(); ExpectOp(")"); if (inner.Cores.Count == 1 && inner.OrderBy.Count == 0) return inner.Cores[0]; throw Err(); }
            return CoreSel();
        }

        Core CoreSel()
        {
            ExpectKw("SELECT"); var c = new Core();
            if (AcceptKw("DISTINCT")) c.Distinct = true; else AcceptKw("ALL");
            if (AcceptKw("TOP"))
            {
                if (AcceptOp("(")) { c.Top = Expr(); ExpectOp(")"); } else c.Top = Primary();
                if (Kw("PERCENT")) throw new SqlError(40000, "TOP PERCENT is not supported by this stand-in.");
            }
            do c.Items.Add(SelItem()); while (AcceptOp(","));
            if (AcceptKw("INTO")) c.Into = ObjName();
            if (AcceptKw("FROM")) c.From = Sources();
            if (AcceptKw("WHERE")) c.Where = Expr();
            if (AcceptKw("GROUP")) { ExpectKw("BY"); do c.GroupBy.Add(Expr()); while (AcceptOp(",")); }
            if (AcceptKw("HAVING")) c.Having = Expr();
            return c;
        }

        SelItem SelItem()
        {
            if (Op("*")) { i++; return new SelItem { E = new Star() }; }
            if ((Cur.T == T.Id || Cur.T == T.QId) && Peek().IsOp(".") && Peek(2).IsOp("*")) { var q = Cur.V; i += 3; return new SelItem { E = new Star { Qual = q } }; }
            if (Cur.T == T.Var && Peek().IsOp("=")) { var v = Cur.V; i += 2; return new SelItem { Var = v, E = Expr() }; }
            // The T-SQL form alias = expression is not read as an alias here: SELECT total = 1
            // parses as the comparison total = 1, since only @variable = expression is split off
            // above.
            var it = new SelItem { E = Expr() };
            if (AcceptKw("AS")) it.Alias = Cur.T == T.Str ? t[i++].V : Ident();
            else if (Cur.T == T.QId || Cur.T == T.Str || Cur.T == T.Id && !Reserved.Contains(Cur.V)) it.Alias = t[i++].V;
            return it;
        }

        List<Source> Sources()
        {
            var l = new List<Source> { TableRef(null) };
            while (true)
            {
                string j;
                // CROSS APPLY and OUTER APPLY are not join kinds here; CROSS not followed by JOIN
                // ends the source list.
                if (AcceptOp(",")) j = ",";
                else if (AcceptKw("JOIN")) j = "JOIN";
                else if (AcceptKw("INNER")) { ExpectKw("JOIN"); j = "JOIN"; }
                else if (AcceptKw("LEFT")) { AcceptKw("OUTER"); ExpectKw("JOIN"); j = "LEFT JOIN"; }
                else if (AcceptKw("RIGHT")) { AcceptKw("OUTER"); ExpectKw("JOIN"); j = "RIGHT JOIN"; }
                else if (AcceptKw("FULL")) { AcceptKw("OUTER"); ExpectKw("JOIN"); j = "FULL JOIN"; }
                else if (Kw("CROSS") && Peek().Is("JOIN")) { i += 2; j = "CROSS JOIN"; }
                else return l;
                var s = TableRef(j);
                if (j != "," && j != "CROSS JOIN") { ExpectKw("ON"); s.On = Expr(); }
                l.Add(s);
            }
        }

        Source TableRef(string join)
        {
            var s = new Source { Join = join };
            if (AcceptOp("(")) { s.Sub = QueryExpr(); ExpectOp(")"); }
            else s.Table = ObjName();
            // Table hints such as WITH (NOLOCK) are not read: WITH is reserved, so it is not taken
            // as an alias and the clause is left unparsed.
            if (AcceptKw("AS")) s.Alias = Ident();
            else if (Cur.T == T.QId || Cur.T == T.Id && !Reserved.Contains(Cur.V)) s.Alias = Ident();
            return s;
        }

        // ---------------- expressions ----------------
        public Expr Expr()
        {
            var l = And();
            while (AcceptKw("OR")) l = new Bin { Op = "OR", L = l, R = And() };
            return l;
        }

        Expr And()
        {
            var l = NotE();
            while (AcceptKw("AND")) l = new Bin { Op = "AND", L = l, R = NotE() };
            return l;
        }

        Expr NotE() => AcceptKw("NOT") ? new Un { Op = "NOT", E = NotE() } : Pred();

        Expr Pred()
        {
            if (AcceptKw("EXISTS")) { ExpectOp("("); var q = QueryExpr(); ExpectOp(")"); return new Exists { Sub = q }; }
            var l = Add();
            if (Cur.T == T.Op && (Op("=") || Op("<>") || Op("!=") || Op("<") || Op(">") || Op("<=") || Op(">=") || Op("!<") || Op("!>")))
            {
                string op = t[i++].V; op = op == "!=" ? "<>" : op == "!<" ? ">=" : op == "!>" ? "<=" : op;
                return new Bin { Op = op, L = l, R = Add() };
            }
            if (AcceptKw("IS")) { bool not = AcceptKw("NOT"); ExpectKw("NULL"); return new IsNullE { E = l, Not = not }; }
            bool neg = false;
            if (Kw("NOT") && (Peek().Is("IN") || Peek().Is("BETWEEN") || Peek().Is("LIKE"))) { i++; neg = true; }
            if (AcceptKw("IN"))
            {
                ExpectOp("("); var ie = new InE { E = l, Not = neg };
                if (Kw("SELECT")) ie.Sub = QueryExpr(); else { ie.Items = new List<Expr>(); do ie.Items.Add(Expr()); while (AcceptOp(",")); }
                ExpectOp(")"); return ie;
            }
            if (AcceptKw("BETWEEN")) { var lo = Add(); ExpectKw("AND"); return new Between { E = l, Lo = lo, Hi = Add(), Not = neg }; }
            if (AcceptKw("LIKE")) { var lk = new Like { E = l, P = Add(), Not = neg }; if (AcceptKw("ESCAPE")) lk.Esc = Add(); return lk; }
            if (neg) throw Err();
            return l;
        }

        Expr Add()
        {
            var l = Mul();
            while (Cur.T == T.Op && (Op("+") || Op("-") || Op("&") || Op("|") || Op("^"))) { string op = t[i++].V; l = new Bin { Op = op, L = l, R = Mul() }; }
            return l;
        }

        Expr Mul()
        {
            var l = Unary();
            while (Cur.T == T.Op && (Op("*") || Op("/") || Op("%"))) { string op = t[i++].V; l = new Bin { Op = op, L = l, R = Unary() }; }
            return l;
        }

        Expr Unary()
        {
            if (Op("-") || Op("+") || Op("~"))
            {
                string op = t[i++].V; var e = Unary();
                if (op == "-" && e is Lit lt && lt.V is long lv) return new Lit { V = -lv, Text = "-" + lt.Text };
                if (op == "-" && e is Lit ld && ld.V is decimal dv) return new Lit { V = -dv, Text = "-" + ld.Text };
                return op == "+" ? e : new Un { Op = op, E = e };
            }
            return Primary();
        }

        static readonly HashSet<string> DateParts = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "year","yy","yyyy","month","mm","m","day","dd","d","hour","hh","minute","mi","n","second","ss","s" };

        Expr Primary()
        {
            var c = Cur;
            switch (c.T)
            {
                case T.Num:
                    i++;
                    if (c.V.Contains('e') || c.V.Contains('E')) return new Lit { V = double.Parse(c.V, TType.Inv), Text = c.V };
                    if (c.V.Contains('.')) return new Lit { V = decimal.Parse(c.V, TType.Inv), Text = c.V };
                    // Integers that fit in a long become long literals, so 3000000000 is integral
                    // here, while SQL Server types integer literals beyond the int range as
                    // numeric.
                    if (long.TryParse(c.V, out long lv)) return new Lit { V = lv, Text = c.V };
                    return new Lit { V = decimal.Parse(c.V, TType.Inv), Text = c.V };
                case T.Str: i++; return new Lit { V = c.V, N = c.N };
                case T.Var: i++; return new VarRef { Name = c.V };
                case T.Op:
                    if (c.V == "(")
                    {
                        i++;
                        if (Kw("SELECT")) { var q = QueryExpr(); ExpectOp(")"); return new SubQ { Sub = q }; }
                        var e = Expr(); ExpectOp(")"); return e;
                    }
                    throw Err();
                case T.Id: case T.QId:
                    break;
                default: throw Err();
            }
            if (c.T == T.Id)
            {
                string u = c.V.ToUpperInvariant();
                if (u == "NULL") { i++; return new Lit { V = null }; }
                if (u == "CASE")
                {
                    i++; var ce = new Case();
                    if (!Kw("WHEN")) ce.Operand = Expr();
                    while (AcceptKw("WHEN")) { var w = Expr(); ExpectKw("THEN"); ce.Whens.Add((w, Expr())); }
                    if (AcceptKw("ELSE")) ce.Else = Expr();
                    ExpectKw("END"); return ce;
                }
                if ((u == "CAST" || u == "TRY_CAST") && Peek().IsOp("("))
                {
                    i += 2; var e = Expr(); ExpectKw("AS"); var ty = TypeName(); ExpectOp(")");
                    return new Cast { E = e, To = ty, Try = u == "TRY_CAST" };
                }
                if ((u == "CONVERT" || u == "TRY_CONVERT") && Peek().IsOp("("))
                {
                    // CONVERT takes exactly two arguments here; the third style argument that SQL
                    // Server accepts gives a syntax error.
                    i += 2; var ty = TypeName(); ExpectOp(","); var cv = new Cast { E = Expr(), To = ty, Try = u == "TRY_CONVERT" };
                    ExpectOp(")"); return cv;
                }
                if (u == "CURRENT_TIMESTAMP") { i++; return new Func { Name = "GETDATE" }; }
            }
            if (Peek().IsOp("(") && c.T == T.Id)
            {
                i += 2; var f = new Func { Name = c.V.ToUpperInvariant() };
                if (AcceptOp("*")) f.StarArg = true;
                else if (!Op(")"))
                {
                    if (AcceptKw("DISTINCT")) f.Distinct = true;
                    // Parts not in DateParts, such as week, quarter or millisecond, are parsed as
                    // an ordinary expression, so an unquoted week becomes a column reference.
                    if ((f.Name == "DATEDIFF" || f.Name == "DATEADD") && Cur.T == T.Id && DateParts.Contains(Cur.V))
                        f.Args.Add(new Lit { V = t[i++].V.ToLowerInvariant() });
                    else f.Args.Add(Expr());
                    while (AcceptOp(",")) f.Args.Add(Expr());
                }
                ExpectOp(")");
                return f;
            }
            var parts = new List<string> { Ident() };
            while (Op(".") && (Peek().T == T.Id || Peek().T == T.QId)) { i++; parts.Add(Ident()); }
            if (parts.Count > 2) parts.RemoveRange(0, parts.Count - 2);
            return new ColRef { Parts = parts.ToArray() };
        }
    }
}
