// Stands in for Microsoft SQL Server's T-SQL engine: splits a T-SQL batch into statements and runs each on SQLite,
// rewriting only what SQLite cannot take (dbo./sys. names, OUTPUT ... INTO @tableVariable, IF, EXEC, IDENTITY, rowversion).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn {
    internal enum TokenKind { Word, Variable, String, Number, Symbol }

    internal sealed class Token {
        public TokenKind Kind;
        public string Text;
        public bool Quoted;

        public bool Is(string keyword) {
            return Kind == TokenKind.Word && !Quoted && string.Equals(Text, keyword, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsSymbol(string symbol) {
            return Kind == TokenKind.Symbol && Text == symbol;
        }
    }

    internal sealed class Statement {
        public string Kind;
        public List<Token> Tokens;
        public Statement Then, Else;
        public List<Statement> Block;
    }

    /// <summary>One result set of a batch, read completely.</summary>
    internal sealed class ResultSet {
        public string[] Names;
        public string[] DataTypeNames;
        public Type[] Types;
        public readonly List<object[]> Rows = new List<object[]>();
    }

    internal sealed class TSqlBatch {
        internal const string Collation = "SQL_Latin1_General_CP1_CI_AS";
        private static readonly string[] _Starters = { "INSERT", "UPDATE", "DELETE", "DECLARE", "IF", "ELSE", "EXEC", "EXECUTE", "BEGIN",
            "CREATE", "ALTER", "DROP", "MERGE", "RETURN", "PRINT", "WHILE", "SELECT", "SET" };
        private static int _TableVariableCounter;

        private readonly SqlServerConnection _Connection;
        private readonly Dictionary<string, object> _Variables;
        private readonly Dictionary<string, string> _TableVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private bool _Returned;

        public readonly List<ResultSet> Results;
        public int RecordsAffected = -1;

        private TSqlBatch(SqlServerConnection connection, Dictionary<string, object> variables, List<ResultSet> results) {
            _Connection = connection;
            _Variables = new Dictionary<string, object>(variables, StringComparer.OrdinalIgnoreCase);
            Results = results;
        }

        /// <summary>Runs one batch (no GO inside) with the given parameter values (names with '@').</summary>
        public static TSqlBatch Execute(SqlServerConnection connection, string sql, Dictionary<string, object> parameters) {
            var batch = new TSqlBatch(connection, parameters, new List<ResultSet>());
            var tokens = Normalize(Tokenize(sql));
            // The procedure text is stored without being parsed, and INSERT OR REPLACE lets CREATE
            // overwrite a procedure of the same name. SQL Server parses a procedure when it is
            // created and fails CREATE PROCEDURE on a name already in use.
            if (tokens.Count > 2 && (tokens[0].Is("CREATE") || tokens[0].Is("ALTER")) && (tokens[1].Is("PROC") || tokens[1].Is("PROCEDURE"))) {
                batch.Sql("INSERT OR REPLACE INTO [sys_sql_modules] (name, definition) VALUES (@__name, @__definition)",
                    new Dictionary<string, object> { { "@__name", tokens[2].Text }, { "@__definition", sql } });
                return batch;
            }
            batch.Run(tokens);
            return batch;
        }

        /// <summary>Runs a stored procedure of the database with positional and named arguments.</summary>
        public static TSqlBatch Call(SqlServerConnection connection, string name, List<object> positional, Dictionary<string, object> named) {
            var batch = new TSqlBatch(connection, new Dictionary<string, object>(), new List<ResultSet>());
            batch.CallProcedure(name, positional, named);
            return batch;
        }

        private void Run(List<Token> tokens) {
            try {
                int i = 0;
                var statements = new List<Statement>();
                Statement statement;
                while ((statement = ParseStatement(tokens, ref i)) != null) {
                    statements.Add(statement);
                }
                foreach (var s in statements) {
                    if (_Returned) break;
                    Exec(s);
                }
            } finally {
                foreach (var name in _TableVariables.Values) {
                    Sql("DROP TABLE IF EXISTS temp.[" + name + "]", null);
                }
                _TableVariables.Clear();
            }
        }

        #region Tokens

        internal static List<Token> Tokenize(string sql) {
            var tokens = new List<Token>();
            int i = 0, n = sql.Length;
            while (i < n) {
                char c = sql[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-') {
                    while (i < n && sql[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && i + 1 < n && sql[i + 1] == '*') {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? n : end + 2;
                    continue;
                }
                if (c == '[' || c == '"') {
                    char close = c == '[' ? ']' : '"';
                    var sb = new StringBuilder();
                    i++;
                    while (i < n) {
                        if (sql[i] == close) {
                            if (i + 1 < n && sql[i + 1] == close) { sb.Append(close); i += 2; continue; }
                            break;
                        }
                        sb.Append(sql[i++]);
                    }
                    i++;
                    tokens.Add(new Token { Kind = TokenKind.Word, Text = sb.ToString(), Quoted = true });
                    continue;
                }
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\'')) {
                    if (c != '\'') i++;
                    var sb = new StringBuilder();
                    i++;
                    while (i < n) {
                        if (sql[i] == '\'') {
                            if (i + 1 < n && sql[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            break;
                        }
                        sb.Append(sql[i++]);
                    }
                    i++;
                    tokens.Add(new Token { Kind = TokenKind.String, Text = sb.ToString() });
                    continue;
                }
                int start = i;
                if (c == '@') {
                    i++;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || "_@#$".IndexOf(sql[i]) >= 0)) i++;
                    tokens.Add(new Token { Kind = TokenKind.Variable, Text = sql.Substring(start, i - start) });
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1]))) {
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '.')) i++;
                    tokens.Add(new Token { Kind = TokenKind.Number, Text = sql.Substring(start, i - start) });
                    continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '#') {
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || "_#$".IndexOf(sql[i]) >= 0)) i++;
                    tokens.Add(new Token { Kind = TokenKind.Word, Text = sql.Substring(start, i - start) });
                    continue;
                }
                string two = i + 1 < n ? sql.Substring(i, 2) : "";
                if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "||") {
                    tokens.Add(new Token { Kind = TokenKind.Symbol, Text = two });
                    i += 2;
                    continue;
                }
                tokens.Add(new Token { Kind = TokenKind.Symbol, Text = c.ToString() });
                i++;
            }
            return tokens;
        }

        /// <summary>Drops the schema dbo from names and turns sys.X into the stand-in's table sys_X.</summary>
        internal static List<Token> Normalize(List<Token> tokens) {
            var result = new List<Token>(tokens.Count);
            for (int i = 0; i < tokens.Count; i++) {
                var t = tokens[i];
                bool dotted = i + 2 < tokens.Count && tokens[i + 1].IsSymbol(".") && tokens[i + 2].Kind == TokenKind.Word;
                if (t.Kind == TokenKind.Word && dotted && string.Equals(t.Text, "dbo", StringComparison.OrdinalIgnoreCase)) {
                    i++;
                    continue;
                }
                if (t.Kind == TokenKind.Word && dotted && string.Equals(t.Text, "sys", StringComparison.OrdinalIgnoreCase)) {
                    result.Add(new Token { Kind = TokenKind.Word, Text = "sys_" + tokens[i + 2].Text, Quoted = true });
                    i += 2;
                    continue;
                }
                result.Add(t);
            }
            return result;
        }

        /// <summary>Writes tokens as SQLite text.</summary>
        private string Render(IList<Token> tokens) {
            var sb = new StringBuilder();
            var limits = new Dictionary<int, string>();
            int depth = 0;
            for (int i = 0; i < tokens.Count; i++) {
                var t = tokens[i];
                var next = i + 1 < tokens.Count ? tokens[i + 1] : null;
                string text;
                switch (t.Kind) {
                    case TokenKind.Word:
                        if (t.Quoted) {
                            text = "[" + t.Text.Replace("]", "]]") + "]";
                        } else if ((t.Is("Inserted") || t.Is("Deleted")) && next != null && next.IsSymbol(".")) {
                            i++;
                            continue;
                        } else if (t.Is("OPTION") && next != null && next.IsSymbol("(")) {
                            i = Matching(tokens, i + 1);
                            continue;
                        } else if (t.Is("TOP") && i > 0 && tokens[i - 1].Is("SELECT")) {
                            int end = next.IsSymbol("(") ? Matching(tokens, i + 1) : i + 1;
                            limits[depth] = Render(tokens.Skip(i + 1).Take(end - i).ToList());
                            i = end;
                            continue;
                        } else if (t.Is("db_name") && next != null && next.IsSymbol("(")) {
                            // Compared case-insensitively like every string under SQL Server's default collation.
                            int close = Matching(tokens, i + 1);
                            text = "(db_name" + Render(tokens.Skip(i + 1).Take(close - i).ToList()) + " COLLATE " + Collation + ")";
                            i = close;
                        } else if (t.Is("COUNT_BIG")) {
                            text = "COUNT";
                        } else if (t.Is("ISNULL")) {
                            text = "IFNULL";
                        } else if (t.Is("LEN")) {
                            text = "LENGTH";
                        } else {
                            text = t.Text;
                        }
                        break;
                    case TokenKind.Variable:
                        string table;
                        if (_TableVariables.TryGetValue(t.Text, out table)) {
                            text = "temp.[" + table + "]";
                        } else if (string.Equals(t.Text, "@@ROWCOUNT", StringComparison.OrdinalIgnoreCase)) {
                            text = "changes()";
                        } else if (string.Equals(t.Text, "@@IDENTITY", StringComparison.OrdinalIgnoreCase)) {
                            text = "last_insert_rowid()";
                        } else {
                            // T-SQL variable names ignore case; SQLite's parameter names do not.
                            text = t.Text.ToLowerInvariant();
                        }
                        break;
                    case TokenKind.String:
                        text = "'" + t.Text.Replace("'", "''") + "'";
                        break;
                    case TokenKind.Number:
                        text = t.Text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? "X'" + t.Text.Substring(2) + "'" : t.Text;
                        break;
                    default:
                        text = t.Text;
                        if (t.Text == "(") {
                            depth++;
                        } else if (t.Text == ")") {
                            string limit;
                            if (limits.TryGetValue(depth, out limit)) {
                                sb.Append(" LIMIT ").Append(limit);
                                limits.Remove(depth);
                            }
                            depth--;
                        }
                        break;
                }
                sb.Append(' ').Append(text);
            }
            string last;
            if (limits.TryGetValue(0, out last)) sb.Append(" LIMIT ").Append(last);
            return sb.ToString();
        }

        /// <summary>Index of the ')' that closes the '(' at index open.</summary>
        private static int Matching(IList<Token> tokens, int open) {
            int depth = 0;
            for (int i = open; i < tokens.Count; i++) {
                if (tokens[i].IsSymbol("(")) depth++;
                else if (tokens[i].IsSymbol(")") && --depth == 0) return i;
            }
            return tokens.Count - 1;
        }

        /// <summary>Index of the first top-level token (from start) that is one of the keywords, or the end.</summary>
        private static int Find(IList<Token> tokens, int start, int end, params string[] keywords) {
            int depth = 0;
            for (int i = start; i < end; i++) {
                var t = tokens[i];
                if (t.IsSymbol("(")) depth++;
                else if (t.IsSymbol(")")) depth--;
                else if (depth == 0 && keywords.Any(t.Is)) return i;
            }
            return end;
        }

        /// <summary>Splits tokens[start, end) at top-level commas.</summary>
        private static List<List<Token>> SplitCommas(IList<Token> tokens, int start, int end) {
            var parts = new List<List<Token>> { new List<Token>() };
            int depth = 0;
            for (int i = start; i < end; i++) {
                var t = tokens[i];
                if (t.IsSymbol("(")) depth++;
                else if (t.IsSymbol(")")) depth--;
                if (depth == 0 && t.IsSymbol(",")) parts.Add(new List<Token>());
                else parts[parts.Count - 1].Add(t);
            }
            return parts;
        }

        #endregion

        #region Statements

        private static Statement ParseStatement(List<Token> tokens, ref int i) {
            while (i < tokens.Count && tokens[i].IsSymbol(";")) i++;
            if (i >= tokens.Count) return null;
            var first = tokens[i];
            if (first.Is("IF")) {
                i++;
                var statement = new Statement { Kind = "IF", Tokens = TakeStatement(tokens, ref i, "IF") };
                statement.Then = ParseStatement(tokens, ref i);
                int j = i;
                while (j < tokens.Count && tokens[j].IsSymbol(";")) j++;
                if (j < tokens.Count && tokens[j].Is("ELSE")) {
                    i = j + 1;
                    statement.Else = ParseStatement(tokens, ref i);
                }
                return statement;
            }
            if (first.Is("BEGIN") && !(i + 1 < tokens.Count && (tokens[i + 1].Is("TRAN") || tokens[i + 1].Is("TRANSACTION")))) {
                i++;
                var block = new Statement { Kind = "BLOCK", Block = new List<Statement>() };
                while (i < tokens.Count && !tokens[i].Is("END")) {
                    while (i < tokens.Count && tokens[i].IsSymbol(";")) i++;
                    if (i < tokens.Count && tokens[i].Is("END")) break;
                    var inner = ParseStatement(tokens, ref i);
                    if (inner == null) break;
                    block.Block.Add(inner);
                }
                i++;
                return block;
            }
            i++;
            var body = TakeStatement(tokens, ref i, first.Text.ToUpperInvariant());
            body.Insert(0, first);
            return new Statement { Kind = first.Kind == TokenKind.Word ? first.Text.ToUpperInvariant() : "", Tokens = body };
        }

        /// <summary>Takes the tokens of a statement of the given kind (first keyword already taken) up to ';' or the next statement.</summary>
        private static List<Token> TakeStatement(List<Token> tokens, ref int i, string kind) {
            var result = new List<Token>();
            int depth = 0, caseDepth = 0;
            for (; i < tokens.Count; i++) {
                var t = tokens[i];
                if (t.IsSymbol("(")) depth++;
                else if (t.IsSymbol(")")) depth--;
                else if (depth == 0) {
                    if (t.IsSymbol(";")) { i++; break; }
                    if (t.Is("CASE")) caseDepth++;
                    else if (t.Is("END") && caseDepth > 0) caseDepth--;
                    else if (t.Is("END")) break;
                    else if (caseDepth == 0 && _Starters.Any(t.Is) && !Continues(t, kind, result)) break;
                }
                result.Add(t);
            }
            return result;
        }

        private static bool Continues(Token t, string kind, List<Token> taken) {
            var previous = taken.Count > 0 ? taken[taken.Count - 1] : null;
            if (t.Is("SELECT")) {
                return kind == "INSERT" || kind == "CREATE" || (previous != null && (previous.Is("UNION") || previous.Is("ALL") || previous.Is("EXCEPT") || previous.Is("INTERSECT")));
            }
            if (t.Is("SET")) return kind == "UPDATE" || kind == "ALTER";
            return false;
        }

        private void Exec(Statement s) {
            var t = s.Tokens;
            switch (s.Kind) {
                case "IF":
                    if (Convert.ToInt64(Scalar("SELECT CASE WHEN" + Render(t) + " THEN 1 ELSE 0 END")) == 1) Exec(s.Then);
                    else if (s.Else != null) Exec(s.Else);
                    return;
                case "BLOCK":
                    foreach (var inner in s.Block) {
                        if (_Returned) return;
                        Exec(inner);
                    }
                    return;
                case "RETURN":
                    // RETURN ends the batch or procedure, but any value after it is ignored,
                    // unlike SQL Server, which hands that integer status to EXEC @rc = ...
                    _Returned = true;
                    return;
                case "PRINT":
                    // PRINT does nothing here, unlike SQL Server, which sends its text to the
                    // client as an informational message.
                    return;
                case "DECLARE":
                    Declare(t);
                    return;
                case "SET":
                    // Only SET @variable = expression takes effect; session options such as SET
                    // NOCOUNT ON are ignored here, so RecordsAffected still counts rows where SQL
                    // Server's reader would report -1.
                    if (t.Count > 2 && t[1].Kind == TokenKind.Variable && t[2].IsSymbol("=")) {
                        _Variables[t[1].Text] = Evaluate(t.Skip(3).ToList());
                    }
                    return;
                case "EXEC":
                case "EXECUTE":
                    ExecProcedure(t);
                    return;
                case "ALTER":
                    if (t.Count > 1 && t[1].Is("DATABASE")) {
                        // Service Broker and other database options: the stand-in records ENABLE_BROKER in sys.databases.
                        if (t.Any(x => x.Is("ENABLE_BROKER"))) Count(Sql("UPDATE [sys_databases] SET is_broker_enabled = 1 WHERE database_id = db_id()", null));
                        return;
                    }
                    break;
                case "CREATE":
                    if (t.Count > 2 && t[1].Is("TABLE")) {
                        Sql("CREATE TABLE " + Render(new[] { t[2] }) + " (" + ColumnDefinitions(t, 3) + ")", null);
                        return;
                    }
                    break;
                case "SELECT":
                    var items = SplitCommas(t, 1, Find(t, 1, t.Count, "FROM", "INTO", "WHERE", "UNION"));
                    var result = Query(Render(t), new HashSet<int>(Enumerable.Range(0, items.Count).Where(k => items[k].Count > 0 && items[k][0].Is("COUNT_BIG"))));
                    if (items.Count == result.Names.Length && !items.Any(x => x.Count == 0 || x[x.Count - 1].IsSymbol("*"))) {
                        // SQL Server names an expression column without alias "".
                        for (int k = 0; k < items.Count; k++) if (!Named(items[k])) result.Names[k] = "";
                    }
                    Results.Add(result);
                    return;
                case "INSERT":
                case "UPDATE":
                case "DELETE":
                    Modify(s.Kind, t);
                    return;
            }
            // A WHILE statement reaches this line holding only its condition and goes to SQLite as
            // text, and the BEGIN ... END after it is parsed as a separate statement; SQL Server
            // instead repeats that body while the condition holds.
            Sql(Render(t), null);
        }

        /// <summary>Column definitions of CREATE TABLE / DECLARE @t TABLE, starting at the '(' index.</summary>
        private string ColumnDefinitions(List<Token> t, int open) {
            var items = SplitCommas(t, open + 1, Matching(t, open));
            var defs = new List<string>();
            foreach (var item in items) {
                var rest = item.Where(x => !x.Is("CLUSTERED") && !x.Is("NONCLUSTERED") && !x.Is("ROWGUIDCOL")).ToList();
                if (rest[0].Is("CONSTRAINT") || rest[0].Is("PRIMARY") || rest[0].Is("UNIQUE") || rest[0].Is("FOREIGN") || rest[0].Is("CHECK")) {
                    defs.Add(Render(rest));
                    continue;
                }
                string name = Render(new[] { rest[0] });
                string type = rest[1].Text.ToLowerInvariant();
                int after = 2;
                string size = "";
                if (rest.Count > 2 && rest[2].IsSymbol("(")) {
                    after = Matching(rest, 2) + 1;
                    if (!rest[3].Is("MAX")) size = string.Concat(rest.Skip(2).Take(after - 2).Select(x => x.Text));
                }
                if (rest.Any(x => x.Is("IDENTITY"))) {
                    // IDENTITY becomes SQLite's INTEGER PRIMARY KEY AUTOINCREMENT, so any seed and
                    // increment are ignored and the column becomes the primary key even where SQL
                    // Server's table declares none on it.
                    defs.Add(name + " INTEGER PRIMARY KEY AUTOINCREMENT");
                } else if (type == "rowversion" || type == "timestamp") {
                    defs.Add(name + " rowversion NOT NULL DEFAULT (rv_next())");
                } else {
                    bool text = type.Contains("char") || type.Contains("text") || type == "uniqueidentifier";
                    defs.Add(name + " " + type + size + (text ? " COLLATE " + Collation : "") + Render(rest.Skip(after).ToList()));
                }
            }
            return string.Join(", ", defs);
        }

        private void Declare(List<Token> t) {
            if (t.Count > 2 && t[1].Kind == TokenKind.Variable && (t[2].Is("TABLE") || (t[2].Is("AS") && t[3].Is("TABLE")))) {
                int open = t.FindIndex(x => x.IsSymbol("("));
                string name = "tv" + System.Threading.Interlocked.Increment(ref _TableVariableCounter) + "_" + t[1].Text.TrimStart('@');
                Sql("CREATE TEMP TABLE [" + name + "] (" + ColumnDefinitions(t, open) + ")", null);
                _TableVariables[t[1].Text] = name;
                return;
            }
            foreach (var part in SplitCommas(t, 1, t.Count)) {
                int eq = part.FindIndex(x => x.IsSymbol("="));
                _Variables[part[0].Text] = eq < 0 ? null : Evaluate(part.Skip(eq + 1).ToList());
            }
        }

        /// <summary>INSERT, UPDATE, DELETE; OUTPUT [INTO @t] becomes RETURNING.</summary>
        private void Modify(string kind, List<Token> t) {
            int n = t.Count;
            int output = Find(t, 1, n, "OUTPUT");
            List<Token> outputList = null;
            string into = null;
            var before = new List<Token>();
            var after = new List<Token>();
            if (output < n) {
                int end = Find(t, output + 1, n, "INTO", "VALUES", "SELECT", "WHERE", "FROM", "DEFAULT");
                outputList = t.Skip(output + 1).Take(end - output - 1).ToList();
                if (end < n && t[end].Is("INTO")) {
                    into = t[end + 1].Text;
                    end += 2;
                    if (end < n && t[end].IsSymbol("(")) end = Matching(t, end) + 1;
                }
                before.AddRange(t.Take(output));
                after.AddRange(t.Skip(end));
            } else {
                before.AddRange(t);
            }
            string sql;
            if (kind == "UPDATE") {
                var all = before.Concat(after).ToList();
                int set = Find(all, 1, all.Count, "SET");
                int setEnd = Find(all, set + 1, all.Count, "FROM", "WHERE");
                var target = all.Skip(1).Take(set - 1).ToList();
                var assignments = SplitCommas(all, set + 1, setEnd)
                    .Select(a => {
                        int eq = a.FindIndex(x => x.IsSymbol("="));
                        return Render(new[] { a[eq - 1] }) + " =" + Render(a.Skip(eq + 1).ToList());
                    }).ToList();
                string rowVersion = target.Count == 1 ? _Connection.RowVersionColumn(target[0].Text) : null;
                if (rowVersion != null) assignments.Add("[" + rowVersion + "] = rv_next()");
                sql = "UPDATE" + Render(target) + " SET " + string.Join(", ", assignments) + Render(all.Skip(setEnd).ToList());
            } else if (kind == "INSERT") {
                int table = before.Count > 1 && before[1].Is("INTO") ? 2 : 1;
                var sb = new StringBuilder("INSERT INTO" + Render(new[] { before[table] }));
                int i = table + 1;
                if (i < before.Count && before[i].IsSymbol("(")) {
                    int close = Matching(before, i);
                    sb.Append(" (").Append(string.Join(", ", SplitCommas(before, i + 1, close).Select(c => Render(new[] { c[c.Count - 1] })))).Append(")");
                    i = close + 1;
                }
                sb.Append(Render(before.Skip(i).Concat(after).ToList()));
                sql = sb.ToString();
            } else {
                int table = before.Count > 1 && before[1].Is("FROM") ? 2 : 1;
                sql = "DELETE FROM" + Render(before.Skip(table).Concat(after).ToList());
            }
            if (outputList == null) {
                Count(Sql(sql, null));
                return;
            }
            var rows = Query(sql + " RETURNING" + Render(outputList), null);
            Count(rows.Rows.Count);
            if (into == null) {
                Results.Add(rows);
                return;
            }
            string insert = "INSERT INTO" + Render(new[] { new Token { Kind = TokenKind.Variable, Text = into } }) +
                " VALUES (" + string.Join(", ", rows.Names.Select((c, k) => "@__o" + k)) + ")";
            foreach (var row in rows.Rows) {
                var values = new Dictionary<string, object>();
                for (int k = 0; k < row.Length; k++) values["@__o" + k] = row[k];
                Sql(insert, values);
            }
        }

        private void Count(int rows) {
            RecordsAffected = Math.Max(RecordsAffected, 0) + rows;
        }

        /// <summary>Whether a SELECT list item is a column reference or has an alias.</summary>
        private static bool Named(List<Token> item) {
            var last = item[item.Count - 1];
            if (last.Kind != TokenKind.Word || last.Is("END")) return false;
            if (item.Count == 1 || item[item.Count - 2].IsSymbol(".") && item.Take(item.Count - 1).All(x => x.Kind == TokenKind.Word || x.IsSymbol("."))) return true;
            var before = item[item.Count - 2];
            return before.Is("AS") || before.IsSymbol(")") || before.Kind != TokenKind.Symbol;
        }

        private object Evaluate(List<Token> expression) {
            object value;
            if (expression.Count == 1 && expression[0].Kind == TokenKind.Variable && _Variables.TryGetValue(expression[0].Text, out value)) {
                return value;
            }
            return Scalar("SELECT" + Render(expression));
        }

        #endregion

        #region Procedures

        private void ExecProcedure(List<Token> t) {
            int i = 1;
            // In EXEC @rc = name the variable is skipped and never set, unlike SQL Server, which
            // stores the procedure's return status in it.
            if (i + 1 < t.Count && t[i].Kind == TokenKind.Variable && t[i + 1].IsSymbol("=")) i += 2;
            var name = t[i].Text;
            var positional = new List<object>();
            var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (i + 1 < t.Count) {
                foreach (var arg in SplitCommas(t, i + 1, t.Count)) {
                    // OUTPUT and OUT are removed and the arguments are only read, unlike SQL
                    // Server, which copies output parameter values back into the caller's
                    // variables after the call.
                    var a = arg.Where(x => !x.Is("OUTPUT") && !x.Is("OUT")).ToList();
                    if (a.Count > 1 && a[0].Kind == TokenKind.Variable && a[1].IsSymbol("=")) named[a[0].Text] = Evaluate(a.Skip(2).ToList());
                    else positional.Add(Evaluate(a));
                }
            }
            var inner = Call(_Connection, name, positional, named);
            Results.AddRange(inner.Results);
            if (inner.RecordsAffected >= 0) Count(inner.RecordsAffected);
        }

        private void CallProcedure(string name, List<object> positional, Dictionary<string, object> named) {
            var definition = Scalar("SELECT definition FROM [sys_sql_modules] WHERE name = @__name", new Dictionary<string, object> { { "@__name", name } }) as string;
            if (definition == null) throw new SqlServerException("Could not find stored procedure '" + name + "'.");
            var t = Normalize(Tokenize(definition));
            int i = 3, k = 0;
            if (i < t.Count && t[i].IsSymbol("(")) i++;
            while (i < t.Count && t[i].Kind == TokenKind.Variable) {
                string parameter = t[i].Text;
                int end = Find(t, i + 1, t.Count, "AS");
                int comma = SplitCommas(t, i, end)[0].Count + i;
                if (comma < end) end = comma;
                var spec = t.Skip(i + 1).Take(end - i - 1).ToList();
                int eq = spec.FindIndex(x => x.IsSymbol("="));
                object value;
                if (k < positional.Count) value = positional[k];
                else if (!named.TryGetValue(parameter, out value) && eq >= 0) value = Evaluate(spec.Skip(eq + 1).Where(x => !x.Is("OUTPUT") && !x.Is("OUT")).ToList());
                string type = spec.Count > 0 ? spec[0].Text.ToLowerInvariant() : "";
                // Only char and text parameters are converted, to strings; SQL Server converts
                // each argument to its parameter's declared type.
                if (value != null && value != DBNull.Value && (type.Contains("char") || type.Contains("text"))) value = Convert.ToString(value, CultureInfo.InvariantCulture);
                _Variables[parameter] = value;
                k++;
                i = end < t.Count && t[end].IsSymbol(",") ? end + 1 : end;
            }
            while (i < t.Count && !t[i].Is("AS")) i++;
            Run(t.Skip(i + 1).ToList());
        }

        #endregion

        #region SQLite

        /// <summary>Runs a SQLite command; its errors name the SQLite text they came from.</summary>
        private T Run<T>(string sql, Dictionary<string, object> values, Func<SqliteCommand, T> run) {
            using (var command = Command(sql, values)) {
                try {
                    return run(command);
                } catch (SqliteException e) {
                    throw new SqlServerException(e.Message + " (SQLite:" + sql + ")", e);
                }
            }
        }

        private SqliteCommand Command(string sql, Dictionary<string, object> values) {
            var command = _Connection.CreateSqliteCommand(sql);
            foreach (var v in values ?? _Variables) {
                if (sql.IndexOf(v.Key, StringComparison.OrdinalIgnoreCase) >= 0) command.Parameters.AddWithValue(v.Key.ToLowerInvariant(), SqlServerParameter.ToSqlite(v.Value));
            }
            return command;
        }

        private int Sql(string sql, Dictionary<string, object> values) {
            return Run(sql, values, c => c.ExecuteNonQuery());
        }

        private object Scalar(string sql, Dictionary<string, object> values = null) {
            var value = Run(sql, values, c => c.ExecuteScalar());
            return value == DBNull.Value ? null : value;
        }

        private ResultSet Query(string sql, HashSet<int> int64Columns) {
            return Run(sql, null, c => Read(c, int64Columns));
        }

        private static ResultSet Read(SqliteCommand command, HashSet<int> int64Columns) {
            using (var reader = command.ExecuteReader()) {
                int n = reader.FieldCount;
                var result = new ResultSet { Names = new string[n], DataTypeNames = new string[n], Types = new Type[n] };
                for (int k = 0; k < n; k++) {
                    result.Names[k] = reader.GetName(k);
                    string declared = null;
                    try { declared = reader.GetDataTypeName(k); } catch (InvalidOperationException) { }
                    result.DataTypeNames[k] = int64Columns != null && int64Columns.Contains(k) ? "bigint" : declared;
                }
                while (reader.Read()) {
                    var row = new object[n];
                    for (int k = 0; k < n; k++) {
                        if (result.DataTypeNames[k] == null) result.DataTypeNames[k] = reader.GetDataTypeName(k);
                        row[k] = FromSqlite(reader.IsDBNull(k) ? null : reader.GetValue(k), result.DataTypeNames[k]);
                    }
                    result.Rows.Add(row);
                }
                for (int k = 0; k < n; k++) {
                    // Where no type is declared and no row holds a value, the column is typed
                    // object and named sql_variant here, while SQL Server gives each result column
                    // a fixed type.
                    result.Types[k] = TypeOf(result.DataTypeNames[k]) ?? result.Rows.Select(r => r[k]).Where(v => v != DBNull.Value).Select(v => v.GetType()).FirstOrDefault() ?? typeof(object);
                    result.DataTypeNames[k] = (result.DataTypeNames[k] ?? "sql_variant").ToLowerInvariant();
                }
                return result;
            }
        }

        private static Type TypeOf(string declared) {
            var d = (declared ?? "").Trim().ToLowerInvariant();
            if (d == "") return null;
            if (d.Contains("char") || d.Contains("text")) return typeof(string);
            if (d == "uniqueidentifier") return typeof(Guid);
            if (d.Contains("date")) return typeof(DateTime);
            if (d == "bit") return typeof(bool);
            if (d == "smallint") return typeof(short);
            if (d == "tinyint") return typeof(byte);
            if (d == "bigint") return typeof(long);
            if (d.Contains("int")) return typeof(int);
            if (d == "rowversion" || d == "timestamp" || d.Contains("binary") || d == "image") return typeof(byte[]);
            if (d == "real" || d == "float") return typeof(double);
            if (d == "decimal" || d == "numeric" || d.Contains("money")) return typeof(decimal);
            return null;
        }

        /// <summary>SQL Server's CLR value for a SQLite value of a column with the declared type.</summary>
        private static object FromSqlite(object value, string declared) {
            if (value == null) return DBNull.Value;
            var type = TypeOf(declared);
            if (type == null || type == value.GetType()) return value;
            if (type == typeof(Guid)) return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString());
            if (type == typeof(DateTime)) return value is string s ? DateTime.Parse(s, CultureInfo.InvariantCulture) : Convert.ToDateTime(value);
            if (type == typeof(byte[])) return value as byte[] ?? Encoding.UTF8.GetBytes(value.ToString());
            if (type == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
